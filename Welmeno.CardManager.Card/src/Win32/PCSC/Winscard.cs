using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// PCSC smart card APIs.
    /// </summary>
    [SecurityCritical]
    public static class Winscard
    {
        #region Functions

        /// <summary>
        /// Creates a SCARD context.
        /// </summary>
        /// <param name="scope">Scope of context (user or system).</param>
        /// <returns>Instance of SCARD context.</returns>
        /// <seealso cref="CardScope"/>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static SafeCardContext SCardEstablishContext(CardScope scope)
        {
            SafeCardContext context;
            int error = WinscardNative.SCardEstablishContext(scope, IntPtr.Zero, IntPtr.Zero, out context);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            return context;
        }

        /// <summary>
        /// Connects to the specified reader.
        /// </summary>
        /// <param name="context">The PCSC context.</param>
        /// <param name="readerName">Reader name to connect.</param>
        /// <param name="shareMode">Sharing mode with other applications.</param>
        /// <param name="preferredProtocols">Preferred protocols.</param>
        /// <param name="activeProtocol">Returns actually used protocol.</param>
        /// <returns>SCARD handle of card in specified reader.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static SafeCardHandle SCardConnect(SafeCardContext context, string readerName, CardShareMode shareMode, CardProtocol preferredProtocols, out CardProtocol activeProtocol)
        {
            SafeCardHandle card;
            int error = WinscardNative.SCardConnect(context, readerName, shareMode, preferredProtocols, out card, out activeProtocol);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            return card;
        }

        /// <summary>
        /// Waits until the reader is unlocked and then locks it.
        /// </summary>
        /// <param name="card">Specifies a handle obtained by using the <see cref="SCardConnect"/> function.</param>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static void SCardBeginTransaction(SafeCardHandle card)
        {
            int error = WinscardNative.SCardBeginTransaction(card);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);
        }

        /// <summary>
        /// Unlocks the reader.
        /// </summary>
        /// <param name="card">Specifies a handle obtained by using the <see cref="SCardConnect"/> function.</param>
        /// <param name="disposition">Action to be taken on the card on return to shared mode. It can be one of the following values: <c>SCARD_EJECT_CARD</c>, <c>SCARD_LEAVE_CARD</c>, <c>SCARD_RESET_CARD</c> or <c>SCARD_UNPOWER_CARD</c>.</param>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static void SCardEndTransaction(SafeCardHandle card, CardDisposition disposition)
        {
            int error = WinscardNative.SCardEndTransaction(card, disposition);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);
        }


        /// <summary>
        /// Gets the names of all lists of smart card readers.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <returns>List of reader names.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static string[] SCardListReaders(SafeCardContext context)
        {
            return winscard_list(context, null);
        }

        /// <summary>
        /// Blocks execution until the current availability of the cards in a specific set of readers changes.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="timeout">Timeout in milliseconds.</param>
        /// <param name="readerStates">Data structure describing readers to be monitored.</param>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static void SCardGetStatusChange(SafeCardContext context, int timeout, SCARD_READERSTATE[] readerStates)
        {
            int error = WinscardNative.SCardGetStatusChange(context, timeout, readerStates, readerStates == null ? 0 : readerStates.Length);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);
        }

        /// <summary>
        /// Gets an attribute of the IFD handler or the smart card.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="card">Instance of valid SCARD handle.</param>
        /// <param name="attrId">Attribute identifier.</param>
        /// <returns>Attribute as byte array.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static byte[] SCardGetAttribAsBytes(SafeCardContext context, SafeCardHandle card, CardAttributeId attrId)
        {
            IntPtr ptrAttrib;
            // A length of -1 asks WinSCard to allocate the buffer, which must then be freed with
            // SCardFreeMemory.
            int length = -1;

            int error = WinscardNative.SCardGetAttrib(card, attrId, out ptrAttrib, ref length);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            byte[] buffer = new byte[length];
            // The copy is made before the native buffer is freed; the buffer must not be touched
            // after the free.
            Marshal.Copy(ptrAttrib, buffer, 0, buffer.Length);
            WinscardNative.SCardFreeMemory(context, ptrAttrib);

            return buffer;
        }

        /// <summary>
        /// Gets an attribute of the IFD handler or the smart card.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="card">Instance of valid SCARD handle.</param>
        /// <param name="attrId">Attribute identifier.</param>
        /// <returns>DWord attribute.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static uint SCardGetAttribAsDword(SafeCardContext context, SafeCardHandle card, CardAttributeId attrId)
        {
            IntPtr ptrAttrib;
            int length = -1;

            int error = WinscardNative.SCardGetAttrib(card, attrId, out ptrAttrib, ref length);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            // Reads four bytes whatever length was returned.
            uint attrib = (uint)Marshal.ReadInt32(ptrAttrib);
            WinscardNative.SCardFreeMemory(context, ptrAttrib);

            return attrib;
        }

        /// <summary>
        /// Gets an attribute of the IFD handler or the smart card as string.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="card">Instance of valid SCARD handle.</param>
        /// <param name="attrId">Attribute identifier.</param>
        /// <returns>String attribute.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static string SCardGetAttribAsString(SafeCardContext context, SafeCardHandle card, CardAttributeId attrId)
        {
            IntPtr ptrAttrib;
            int length = -1;

            int error = WinscardNative.SCardGetAttrib(card, attrId, out ptrAttrib, ref length);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            // Read as ANSI and ends at the first zero byte.
            string attrib = Marshal.PtrToStringAnsi(ptrAttrib);
            WinscardNative.SCardFreeMemory(context, ptrAttrib);

            return attrib;
        }

        /// <summary>
        /// Gets all cards that matches given ATR.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="atr">Card ATR to query.</param>
        /// <returns>List of readers.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static string[] SCardListCards(SafeCardContext context, byte[] atr)
        {
            return winscard_list(context, atr);
        }

        /// <summary>
        /// Gets a provider library name for given card.
        /// </summary>
        /// <param name="context">Instance of valid SCARD context.</param>
        /// <param name="cardName">Card name.</param>
        /// <param name="providerId">Provider identifier.</param>
        /// <returns>Provider library name.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static string SCardGetCardTypeProviderName(SafeCardContext context, string cardName, CardProviderId providerId)
        {
            IntPtr ptrResult;
            int length = -1;

            int error = WinscardNative.SCardGetCardTypeProviderName(context, cardName, providerId, out ptrResult, ref length);
            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            // Read as UTF-16, unlike the ANSI attribute string.
            string result = Marshal.PtrToStringUni(ptrResult);
            WinscardNative.SCardFreeMemory(context, ptrResult);

            return result;
        }

        /// <summary>
        /// Sends a command to the smart card and receives the card response.
        /// </summary>
        /// <param name="card">Specifies a handle obtained by using the SCardConnect function.</param>
        /// <param name="activeProtocol">Specifies the current active protocol of the card.</param>
        /// <param name="sendBuffer">Specifies the command byte array to be sent to the card.</param>
        /// <param name="recvBuffer">Receives the card response byte array.</param>
        /// <param name="recvLength">Length of the response byte array.</param>
        /// <returns>Two-byte value that contains the command processing status from card.</returns>
        /// <exception cref="WinscardException"/>
        [SecurityCritical]
        public static ushort SCardTransmit(SafeCardHandle card, CardProtocol activeProtocol, byte[] sendBuffer, byte[] recvBuffer, ref uint recvLength)
        {
            WinscardNative.SCARD_IO_REQUEST pioSendRequest = new WinscardNative.SCARD_IO_REQUEST(activeProtocol);

            // Under T=0, a command longer than 5 + Lc has its last byte (Le) dropped from the
            // length sent; e.g. 5 header bytes, Lc 2 and one Le byte give 8, sent as 7.
            int length = sendBuffer.Length;

            // In some lower levels of the protocol stack, the length of the complete command frame, including the CLA, INS, P1, P2, L, and Lc data 
            // bytes, can be restricted. In such cases, the Lc value should not be interpreted as the total length of the command APDU.
            if (activeProtocol == CardProtocol.SCARD_PROTOCOL_T0 && sendBuffer.Length > 5 && sendBuffer.Length > 5 + sendBuffer[4])
                length--;

            int error = WinscardNative.SCardTransmit(
                card,
                ref pioSendRequest,
                sendBuffer,
                (uint)length,
                IntPtr.Zero,
                recvBuffer,
                ref recvLength
            );

            if (error != WinscardError.SCARD_S_SUCCESS)
                throw new WinscardException(error);

            // Every response must end with SW1 and SW2, so fewer than two bytes is an error.
            if (recvLength < 2)
                throw new WinscardException(WinscardError.SCARD_E_UNEXPECTED);

            // The status word is the last two received bytes, high byte first.
            return (ushort)(recvBuffer[recvLength - 2] * 256 + recvBuffer[recvLength - 1]);
        }
        #endregion

        #region Implementation (private)

        private static string[] winscard_list(SafeCardContext context, byte[] atr)
        {
            string[] readers;
            IntPtr ptrReaders;
            int length = -1;

            // With atr null this lists readers, otherwise card names matching the ATR.
            int retcode = listimpl(
                context, atr, out ptrReaders, ref length);

            if (retcode == WinscardError.SCARD_S_SUCCESS)
            {
                // readers is double NULL-terminated list
                readers = Marshal.PtrToStringUni(ptrReaders, length).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                WinscardNative.SCardFreeMemory(context, ptrReaders);
            }

            else if (retcode == WinscardError.SCARD_E_NO_READERS_AVAILABLE && atr == null)
            {
                // No readers is an empty list only when listing readers; for card lookup it still
                // throws.
                readers = new string[] { };
            }

            else
            {
                throw new WinscardException(retcode);
            }

            return readers;
        }

        private static int listimpl(SafeCardContext context, byte[] atr, out IntPtr ptrReaders, ref int length)
        {
            if (atr == null)
            {
                return WinscardNative.SCardListReaders(context, IntPtr.Zero, out ptrReaders, ref length);
            }
            else
            {
                return WinscardNative.SCardListCards(context, atr, IntPtr.Zero, 0, out ptrReaders, ref length);
            }
        }
        #endregion
    }
}
