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
}
