/*
 * P/Invoke signatures for the PC/SC calls of winscard.dll. A context from SCardEstablishContext is
 * needed to connect to a reader, list readers and cards, wait for status changes and free
 * auto-allocated buffers. SCardConnect turns it into a card handle used for transactions,
 * attributes, APDU exchange and control codes. Safe handle types own the context and card handles
 * and release them through SCardReleaseContext and SCardDisconnect, which is why those two take
 * raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.PCSC
{
    /// <summary>
    /// winscard.dll entry points. Every call returns a PC/SC error code (see
    /// <see cref="WinscardError"/>); nothing here throws on failure.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    internal static class WinscardNative
    {
        internal const string WINSCARD = "winscard.dll";

        /// <summary>
        /// Protocol control information header of SCardTransmit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SCARD_IO_REQUEST
        {
            public uint dwProtocol;
            /// <summary>
            /// Size of this header; the constructor sets it to 8, for two 4-byte fields.
            /// </summary>
            public uint cbPciLength;

            /// <summary>
            /// Pass the active protocol reported by SCardConnect so the header matches the
            /// connection.
            /// </summary>
            public SCARD_IO_REQUEST(CardProtocol protocol)
            {
                dwProtocol = (uint)protocol;
                cbPciLength = (uint)Marshal.SizeOf<SCARD_IO_REQUEST>();
            }
        }

        /// <summary>
        /// Both reserved arguments are passed as IntPtr.Zero; the context comes back already
        /// wrapped, so disposing the safe handle releases it.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardEstablishContext")]
        internal static extern int SCardEstablishContext(
            [In] CardScope scope,
            [In] IntPtr reserved1,
            [In] IntPtr reserved2,
            [Out] out SafeCardContext context);

        /// <summary>
        /// Takes a raw IntPtr because it is the release routine behind <see cref="SafeCardContext"/>.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardReleaseContext")]
        internal static extern int SCardReleaseContext([In] IntPtr context);

        /// <summary>
        /// Unicode entry point, so reader names are UTF-16, the same form SCardListReaders returns.
        /// </summary>
        [DllImport(WINSCARD, CharSet = CharSet.Unicode, EntryPoint = "SCardConnectW")]
        internal static extern int SCardConnect(
            [In] SafeCardContext context,
            [In] string reader,
            [In] CardShareMode shareMode,
            [In] CardProtocol preferredProtocols,
            [Out] out SafeCardHandle card,
            [Out] out CardProtocol activeProtocol);

        /// <summary>
        /// Takes a raw IntPtr because it is the release routine behind <see cref="SafeCardHandle"/>.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardDisconnect")]
        internal static extern int SCardDisconnect([In] IntPtr card, [In] CardDisposition disposition);

        /// <summary>
        /// Begin and end must be paired on the same handle; calls made between them run without
        /// other applications using the card.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardBeginTransaction")]
        internal static extern int SCardBeginTransaction([In] SafeCardHandle card);

        [DllImport(WINSCARD, EntryPoint = "SCardEndTransaction")]
        internal static extern int SCardEndTransaction([In] SafeCardHandle card, [In] CardDisposition disposition);

        /// <summary>
        /// readerStates is read and written back in place; readerCount must not exceed its length,
        /// and timeout is in milliseconds.
        /// </summary>
        [DllImport(WINSCARD, CharSet = CharSet.Unicode, EntryPoint = "SCardGetStatusChangeW")]
        internal static extern int SCardGetStatusChange(
            [In] SafeCardContext context,
            [In] int timeout,
            [In, Out] SCARD_READERSTATE[] readerStates,
            [In] int readerCount);

        /// <summary>
        /// Called with a length of -1 (SCARD_AUTOALLOCATE): WinSCard allocates the buffer, which is
        /// freed with <see cref="SCardFreeMemory"/>.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardGetAttrib")]
        internal static extern int SCardGetAttrib(
            [In] SafeCardHandle card,
            [In] CardAttributeId attrId,
            [Out] out IntPtr attr,
            [In, Out] ref int attrLength);

        [DllImport(WINSCARD, EntryPoint = "SCardFreeMemory")]
        internal static extern int SCardFreeMemory([In] SafeCardContext context, [In] IntPtr memory);

        [DllImport(WINSCARD, CharSet = CharSet.Unicode, EntryPoint = "SCardGetCardTypeProviderNameW")]
        internal static extern int SCardGetCardTypeProviderName(
            [In] SafeCardContext context,
            [In] string cardName,
            [In] CardProviderId providerId,
            [Out] out IntPtr providerName,
            [In, Out] ref int length);

        /// <summary>
        /// With an out pointer the list must be allocated by WinSCard. The length goes in as -1 and
        /// comes back in characters. The result is a sequence of zero-terminated names ended by an
        /// extra zero, freed with SCardFreeMemory.
        /// </summary>
        [DllImport(WINSCARD, CharSet = CharSet.Unicode, EntryPoint = "SCardListReadersW")]
        internal static extern int SCardListReaders(
            [In] SafeCardContext context,
            [In] IntPtr groups,
            [Out] out IntPtr readers,
            [In, Out] ref int length);

        [DllImport(WINSCARD, CharSet = CharSet.Unicode, EntryPoint = "SCardListCardsW")]
        internal static extern int SCardListCards(
            [In] SafeCardContext context,
            [In] byte[] atr,
            [In] IntPtr guidInterfaces,
            [In] int guidInterfaceCount,
            [Out] out IntPtr cards,
            [In, Out] ref int length);

        /// <summary>
        /// recvLength carries the capacity of recvBuffer in and the received byte count out; the
        /// last two received bytes are SW1 SW2, compared against Iso7816.StatusWords.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardTransmit")]
        internal static extern int SCardTransmit(
            [In] SafeCardHandle card,
            [In] ref SCARD_IO_REQUEST sendPci,
            [In] byte[] sendBuffer,
            [In] uint sendLength,
            [In] IntPtr recvPci,
            [Out] byte[] recvBuffer,
            [In, Out] ref uint recvLength);

        /// <summary>
        /// bytesReturned counts the bytes written to outBuffer, which may be fewer than
        /// outBufferSize.
        /// </summary>
        [DllImport(WINSCARD, EntryPoint = "SCardControl")]
        internal static extern int SCardControl(
            [In] SafeCardHandle card,
            [In] uint controlCode,
            [In] byte[] inBuffer,
            [In] uint inBufferSize,
            [Out] byte[] outBuffer,
            [In] uint outBufferSize,
            [Out] out uint bytesReturned);
    }
}
