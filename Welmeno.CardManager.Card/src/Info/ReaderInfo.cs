/*
 * Holds what was found out about one card reader and the card in it, including the card's type and
 * ATR, the module name, path and version, vendor and channel details, and a PC/SC diagnostic
 * message. Instances can only be created and filled from inside the assembly.
 */
namespace Welmeno.CardManager.Card.Info
{
    public class ReaderInfo
    {
        /// <summary>
        /// The constructor sets nothing, so every string property stays null and both flags stay
        /// false until assigned.
        /// </summary>
        internal ReaderInfo()
        {
        }

        /// <summary>
        /// Name des Readers
        /// </summary>
        public string Name { get; internal set; }
        public bool IsCardPresent { get; internal set; }
        public bool IsCardSupported { get; internal set; }
        public CardFamily CardFamily { get; internal set; }
        public CardType CardType { get; internal set; }
        /// <summary>
        /// The card's ATR is kept as the ATR type, which offers the formatted hex string and the
        /// raw bytes.
        /// </summary>
        public ATR CardAtr { get; internal set; }
        public string CardName { get; internal set; }
        public string CardModuleName { get; internal set; }
        public string CardModulePath { get; internal set; }
        public string CardModuleVersion { get; internal set; }
        public string CommunicationType { get; internal set; }
        public string VendorName { get; internal set; }
        public string VendorIfdType { get; internal set; }
        public string VendorIfdVersion { get; internal set; }
        public string ChannelId { get; internal set; }
        public string PcscDiagMessage { get; internal set; }

        public override string ToString()
        {
            // A reader with no Name prints as an empty string.
            return Name ?? string.Empty;
        }
    }
}
