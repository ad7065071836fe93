namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Result of a PIN verification, change or unblock.
    /// </summary>
    public enum CardAuthStatus
    {
        OK = 0,

        /// <summary>
        /// Wrong PIN; tries remain.
        /// </summary>
        WrongEntry = 1,

        /// <summary>
        /// No tries remain (the authenticating PIN is blocked).
        /// </summary>
        Blocked = 2,

        /// <summary>
        /// The user cancelled the PIN entry.
        /// </summary>
        CancelByUser = 3,

        /// <summary>
        /// The PIN entry timed out.
        /// </summary>
        CancelByTimeout = 4,

        // The callers' other names for the results above; each is the same value. ToString() of a
        // value with several names returns the one the runtime's binary search over its sorted
        // names hits first; this order makes that the name above, which logs and messages show.
        Verified = OK,
        OperationSuccessful = OK,
        Ok = OK,
        Deactivated = CancelByUser,
        CancelledByUser = CancelByUser,
        KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed = WrongEntry,
        Failed = CancelByUser,
        UnknownUnblockPinMode = CancelByUser,
        Timeout = CancelByTimeout,
        WrongPin = WrongEntry,
        SystemPinLocked = Blocked,
        Locked = Blocked,
        BlockedDuringUnblocking = Blocked,
        Forbidden = WrongEntry,
        KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed = Blocked,
        UnknownResponse = CancelByUser,
        VerificationError = WrongEntry,
        Success = OK,
    }
}
