/*
 * Collects what was read about one card, and acts as the parent of the PIN, key container, key and
 * CA certificate records. Each child record takes this CardInfo in its constructor. The lists
 * start out empty and are filled from inside the assembly. The nullable counters and the pinpad
 * flag stay null until a value is assigned.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Welmeno.CardManager.Card.Info
{
    public class CardInfo
    {
        /// <summary>
        /// The constructor creates all four lists, so callers can add items without null checks.
        /// </summary>
        internal CardInfo()
        {
            Pins = new List<PinInfo>();
            KeyContainers = new List<KeyContainerInfo>();
            Keys = new List<KeyInfo>();
            CaCertificates = new List<CaCertificateInfo>();
        }

        public CardFamily Family { get; internal set; }
        public CardType Type { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string FullSerialNumber { get; internal set; }
        public List<PinInfo> Pins { get; internal set; }
        public List<KeyContainerInfo> KeyContainers { get; internal set; }
        public List<KeyInfo> Keys { get; internal set; }
        public List<CaCertificateInfo> CaCertificates { get; internal set; }
        public uint? FreeSpace { get; internal set; }
        public uint? FreeKeyContainers { get; internal set; }
        public uint? TotalKeyContainers { get; internal set; }
        public bool? IsPinpadSupported { get; internal set; }
        
        internal string ReaderName { get; set; }
        internal ATR Atr { get; set; }
        internal string Name { get; set; }
        internal string ModuleName { get; set; }

        public override string ToString()
        {
            // The masked serial is used for display, and a null SerialNumber gives an empty
            // string.
            return SerialNumberMasked ?? string.Empty;
        }

        /// <summary>
        /// Erstellt einen maskierten String aus SerialNumber.
        /// </summary>
        public string SerialNumberMasked
        {
            get
            {
                // A null SerialNumber is returned as null, and no masking is done.
                string result = SerialNumber;
                if (result != null)
                {
                    StringBuilder number = new StringBuilder(result);
                    // The loop masks up to five characters, going backwards and leaving the last
                    // two characters visible. With "1234567890" (length 10), indices 7 down to 3
                    // are masked, giving "123*****90". With "1234" it masks indices 1 and 0,
                    // giving "**34". A string of length 2 or less starts at a negative index and
                    // comes back unchanged.
                    for (int i = result.Length - 3, j = 0; i >= 0 && j < 5; i--, j++)
                    {
                        number[i] = '*';
                    }
                    result = number.ToString();
                }
                return result;
            }
        }
    }
}
