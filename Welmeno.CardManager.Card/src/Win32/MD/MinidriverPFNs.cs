using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.MD
{
    /// <summary>
    /// StdCall matches the minidriver export; a different convention corrupts the stack.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate Int32 PFN_CARD_ACQUIRE_CONTEXT(
        [In, Out] ref CARD_DATA cardData,
        [In] UInt32 flags);

    /// <summary>
    /// sessionPin is memory the minidriver returns, so the caller must release it;
    /// attemptsRemaining reports retries left after a failed PIN.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate Int32 PFN_CARD_AUTHENTICATE_EX(
        [In, Out] ref CARD_DATA cardData,
        [In] PIN_ID pinId,
        [In] UInt32 flags,
        [In] byte[] pinData,
        [In] Int32 pinDataLen,
        [Out] out IntPtr sessionPin,
        [Out] out Int32 sessionPinLen,
        [Out] out int attemptsRemaining);

    /// <summary>
    /// Directory and file names are ANSI strings; a null directory is the card's root.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate Int32 PFN_CARD_CREATE_FILE(
        [In, Out] ref CARD_DATA cardData,
        [In, MarshalAs(UnmanagedType.LPStr)] string directoryName,
        [In, MarshalAs(UnmanagedType.LPStr)] string fileName,
        [In] Int32 initialCreationSize,
        [In] CARD_FILE_ACCESS_CONDITION accessCondition);

    /// <summary>
    /// The file contents come back in a buffer the minidriver allocates through the CSP allocator
    /// callbacks; the caller releases it with the free callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate Int32 PFN_CARD_READ_FILE(
        [In, Out] ref CARD_DATA cardData,
        [In, MarshalAs(UnmanagedType.LPStr)] string directoryName,
        [In, MarshalAs(UnmanagedType.LPStr)] string fileName,
        [In] UInt32 flags,
        [Out] out IntPtr data,
        [Out] out Int32 dataLen);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate Int32 PFN_CARD_WRITE_FILE(
        [In, Out] ref CARD_DATA cardData,
        [In, MarshalAs(UnmanagedType.LPStr)] string directoryName,
        [In, MarshalAs(UnmanagedType.LPStr)] string fileName,
        [In] UInt32 flags,
        [In] IntPtr data,
        [In] Int32 dataLen);
}
