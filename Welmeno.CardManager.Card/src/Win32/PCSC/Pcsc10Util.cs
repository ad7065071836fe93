/*
 * Drives a PIN-pad reader through SCardControl control codes. GetFeatures has to run first: it
 * asks the reader for its feature list and keeps, for each known tag, the control code the reader
 * reported. Every other public operation looks up its code in that map and throws
 * NotSupportedException when it is missing. IfdPinProperties reads display and timeout properties
 * and records whether TimeOut2 is supported, which the two command builders consult when they fill
 * in default timeouts. PIN verify and modify run either in one call or as a Start followed by a
 * Finish, and return the card's two-byte status word.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    internal class Pcsc10Util
    {
        /// <summary>
        /// Set only by IfdPinProperties, true when the reader reports TimeOut2 == 1; until then,
        /// defaulted timeouts leave TimeOut2 at 0.
        /// </summary>
        private bool _isTimeOut2Supported = false;
        /// <summary>
        /// Value written into TimeOut when the caller leaves it at 0.
        /// </summary>
        private const int _defaultTimeOut = 30;
        /// <summary>
        /// Maps a feature tag to the control code the reader reported; filled only by GetFeatures
        /// and emptied by GetFeatures and ClearFeatures.
        /// </summary>
        private Dictionary<Pcsc10Features, uint> _features = new Dictionary<Pcsc10Features, uint>();

        internal Pcsc10Util()
        {
        }

        /// <summary>
        /// Rebuilds the feature map from the reader's reply, a run of 6-byte entries: tag, length
        /// 4, and a 4-byte big-endian control code.
        /// </summary>
        public void GetFeatures(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            // Cleared before the query, so if the query throws, the map stays empty and every
            // feature reads as unsupported.
            _features.Clear();
            // Worked code: (0x31 << 16) | (3400 << 2) = 0x310000 | 0x3520 = 0x313520.
            uint code = SCARD_CTL_CODE(3400);
            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, code, null, 0, response, (uint)response.Length, out length);
            switch (ret)
            {
                case WinscardError.SCARD_S_SUCCESS:
                    break;

                // * pinpad not supported - reader dependent error code
                case 1:
                case 50:
                    // These reader-specific codes are taken as a reader with no features: a length
                    // of 0 skips parsing and the map stays empty.
                    length = 0;
                    break;

                default:
                    throw new WinscardException(ret);
            }

            if (length > 0)
            {
                // each TLV is 6 bytes
                if (length % 6 != 0)
                    throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

                // With a length of 18 the loop visits offsets 0, 6 and 12; the modulo check above
                // guarantees that each entry is complete.
                for (int i = 0; i <= length - 6; i = i + 6)
                {
                    // length octet is always 4
                    if (response[i + 1] != 0x04)
                        throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

                    // tag octet for Pcsc10Features
                    byte tag = response[i];

                    // value octets - reverse order
                    Array.Reverse(response, i + 2, 4);
                    // BitConverter reads in machine order, so on a little-endian machine the value
                    // bytes 00 31 35 20, reversed in place to 20 35 31 00, give 0x00313520. The
                    // reversal changes response itself, which is not read again.
                    uint value = BitConverter.ToUInt32(response, i + 2);

                    // ignore unknown supported features
                    if (Enum.IsDefined(typeof(Pcsc10Features), tag))
                    {
                        // A repeated tag overwrites the earlier entry, so the last one wins.
                        _features[(Pcsc10Features)tag] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Afterward every feature-based call throws NotSupportedException until GetFeatures runs
        /// again.
        /// </summary>
        public void ClearFeatures()
        {
            _features.Clear();
        }

        public bool IsFeatureSupported(Pcsc10Features feature)
        {
            return _features.ContainsKey(feature);
        }

        /// <summary>
        /// Reads the 4-byte properties reply when the feature is present and otherwise returns
        /// fixed fallback values. Either way it updates _isTimeOut2Supported, so it has to be
        /// called before PIN commands are built if TimeOut2 should get a default; the fallback sets
        /// the flag to false.
        /// </summary>
        public PIN_PROPERTIES IfdPinProperties(SafeCardHandle cardHandle, out bool isSupported)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            isSupported = IsFeatureSupported(Pcsc10Features.IfdPinProperties);
            PIN_PROPERTIES properties;

            if (isSupported)
            {
                byte[] response = new byte[320];
                uint length;
                int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.IfdPinProperties], null, 0, response, (uint)response.Length, out length);
                if (ret != WinscardError.SCARD_S_SUCCESS)
                    throw new WinscardException(ret);

                // The reply must be exactly 4 bytes: 2 for LcdLayout, then one each for
                // EntryValidationCondition and TimeOut2.
                if (length != 4)
                    throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

                // BitConverter reads these two bytes in machine order.
                properties.LcdLayout = BitConverter.ToUInt16(response, 0);
                properties.EntryValidationCondition = response[2];
                properties.TimeOut2 = response[3];
            }
            else
            {
                properties.LcdLayout = 0;
                properties.EntryValidationCondition = 0x07;
                properties.TimeOut2 = 0;
            }

            // store TimeOut2 supported or not for later use
            _isTimeOut2Supported = properties.TimeOut2 == 1;

            return properties;
        }

        /// <summary>
        /// Sends the verify structure in one call and waits for the reader to return the status
        /// word. The feature check comes before any use of _features, so a missing feature gives
        /// NotSupportedException rather than KeyNotFoundException.
        /// </summary>
        public ushort VerifyPinDirect(SafeCardHandle cardHandle, Pcsc10SpeData speData)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (speData == null)
                throw new ArgumentNullException("speData");

            if (!IsFeatureSupported(Pcsc10Features.VerifyPinDirect))
                throw new NotSupportedException();

            byte[] command = GetVerifyPinData(speData);
            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.VerifyPinDirect], command, (uint)command.Length, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            // The two reply bytes form the status word high byte first: 0x63 0xC2 gives 0x63C2.
            return (ushort)(response[0] * 256 + response[1]);
        }

        /// <summary>
        /// First half of a two-step verify: sends the same structure as VerifyPinDirect with no
        /// reply buffer; VerifyPinFinish collects the status word later.
        /// </summary>
        public void VerifyPinStart(SafeCardHandle cardHandle, Pcsc10SpeData speData)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (speData == null)
                throw new ArgumentNullException("speData");

            if (!IsFeatureSupported(Pcsc10Features.VerifyPinStart))
                throw new NotSupportedException();

            byte[] command = GetVerifyPinData(speData);
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.VerifyPinStart], command, (uint)command.Length, null, 0, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);
        }

        /// <summary>
        /// Second half of the two-step verify; it sends no input and expects a 2-byte status word.
        /// </summary>
        public ushort VerifyPinFinish(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (!IsFeatureSupported(Pcsc10Features.VerifyPinFinish))
                throw new NotSupportedException();

            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.VerifyPinFinish], null, 0, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            return (ushort)(response[0] * 256 + response[1]);
        }

        /// <summary>
        /// Same flow as VerifyPinDirect, but with the structure from GetModifyPinData.
        /// </summary>
        public ushort ModifyPinDirect(SafeCardHandle cardHandle, Pcsc10SpeData speData)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (speData == null)
                throw new ArgumentNullException("speData");

            if (!IsFeatureSupported(Pcsc10Features.ModifyPinDirect))
                throw new NotSupportedException();

            byte[] command = GetModifyPinData(speData);
            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.ModifyPinDirect], command, (uint)command.Length, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            return (ushort)(response[0] * 256 + response[1]);
        }

        /// <summary>
        /// First half of a two-step modify; pair it with ModifyPinFinish to get the status word.
        /// </summary>
        public void ModifyPinStart(SafeCardHandle cardHandle, Pcsc10SpeData speData)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (speData == null)
                throw new ArgumentNullException("speData");

            if (!IsFeatureSupported(Pcsc10Features.ModifyPinStart))
                throw new NotSupportedException();

            byte[] command = GetModifyPinData(speData);
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.ModifyPinStart], command, (uint)command.Length, null, 0, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);
        }

        /// <summary>
        /// Collects the 2-byte status word after ModifyPinStart.
        /// </summary>
        public ushort ModifyPinFinish(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (!IsFeatureSupported(Pcsc10Features.ModifyPinFinish))
                throw new NotSupportedException();

            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.ModifyPinFinish], null, 0, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            return (ushort)(response[0] * 256 + response[1]);
        }

        /// <summary>
        /// Returns the single byte the reader reports; any other reply length throws.
        /// </summary>
        public byte GetKeyPressed(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (!IsFeatureSupported(Pcsc10Features.GetKeyPressed))
                throw new NotSupportedException();

            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.GetKeyPressed], null, 0, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 1)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            return response[0];
        }

        /// <summary>
        /// Sends the abort control code with no input and returns the 2-byte reply as a word, high
        /// byte first.
        /// </summary>
        public ushort Abort(SafeCardHandle cardHandle)
        {
            if (cardHandle == null)
                throw new ArgumentNullException("cardHandle");

            if (!IsFeatureSupported(Pcsc10Features.Abort))
                throw new NotSupportedException();

            byte[] response = new byte[320];
            uint length;
            int ret = WinscardNative.SCardControl(cardHandle, _features[Pcsc10Features.Abort], null, 0, response, (uint)response.Length, out length);
            if (ret != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(ret);

            if (length != 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            return (ushort)(response[0] * 256 + response[1]);
        }

        /// <summary>
        /// Serializes the verify structure field by field in the order written; BinaryWriter writes
        /// multi-byte values little-endian, and each field's width follows its type in
        /// Pcsc10SpeData.
        /// </summary>
        private byte[] GetVerifyPinData(Pcsc10SpeData speData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // A TimeOut of 0 is replaced with 30, and TimeOut2 is set to 30 as well if the
                    // reader supports it, or to 0 otherwise; both values are written back into
                    // speData. A nonzero TimeOut leaves the caller's TimeOut2 as it is.
                    if (speData.TimeOut == 0)
                    {
                        speData.TimeOut = _defaultTimeOut;
                        speData.TimeOut2 = (byte)(_isTimeOut2Supported ? speData.TimeOut : 0);
                    }

                    writer.Write(speData.TimeOut);
                    writer.Write(speData.TimeOut2);
                    writer.Write(speData.FormatString);
                    writer.Write(speData.PINBlockString);
                    writer.Write(speData.PINLengthFormat);
                    writer.Write(speData.PINMaxExtraDigit);
                    writer.Write(speData.PINMinExtraDigit);
                    writer.Write(speData.EntryValidationCondition);
                    writer.Write(speData.NumberMessage);
                    writer.Write(speData.LangId);
                    writer.Write(speData.MsgIndex1);
                    // Three zero bytes fill the prologue field between the message index and the
                    // APDU length.
                    writer.Write(new byte[3]); // bTeoProlog
                    // Apdu.Length is written through the overload for its type, and the APDU bytes
                    // follow it.
                    writer.Write(speData.Apdu.Length);
                    writer.Write(speData.Apdu);
                }

                // ToArray runs after the writer is disposed, which flushes it;
                // MemoryStream.ToArray still works on a closed stream.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Follows the same layout rules as GetVerifyPinData, with extra fields for the old and new
        /// PIN insertion offsets, PIN confirmation and two more message indexes.
        /// </summary>
        private byte[] GetModifyPinData(Pcsc10SpeData speData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Same timeout defaulting as in GetVerifyPinData.
                    if (speData.TimeOut == 0)
                    {
                        speData.TimeOut = _defaultTimeOut;
                        speData.TimeOut2 = (byte)(_isTimeOut2Supported ? speData.TimeOut : 0);
                    }

                    writer.Write(speData.TimeOut);
                    writer.Write(speData.TimeOut2);
                    writer.Write(speData.FormatString);
                    writer.Write(speData.PINBlockString);
                    writer.Write(speData.PINLengthFormat);
                    writer.Write(speData.InsertionOffsetOld);
                    writer.Write(speData.InsertionOffsetNew);
                    writer.Write(speData.PINMaxExtraDigit);
                    writer.Write(speData.PINMinExtraDigit);
                    writer.Write(speData.ConfirmPIN);
                    writer.Write(speData.EntryValidationCondition);
                    writer.Write(speData.NumberMessage);
                    writer.Write(speData.LangId);
                    writer.Write(speData.MsgIndex1);
                    writer.Write(speData.MsgIndex2);
                    writer.Write(speData.MsgIndex3);
                    writer.Write(new byte[3]); // bTeoProlog
                    writer.Write(speData.Apdu.Length);
                    writer.Write(speData.Apdu);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a smart-card control code with device type 0x31 and zero method and access.
        /// </summary>
        private uint SCARD_CTL_CODE(uint code)
        {
            return CTL_CODE(0x31, code, 0, 0);
        }

        private uint CTL_CODE(uint deviceType, uint function, uint method, uint access)
        {
            // Bit layout: device type from bit 16, access at bits 14 and 15, function from bit 2,
            // and method in bits 0 and 1.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }
    }
}
