namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Result of a PIN verification, change or unblock. The callers' other names for a result are
    /// aliases of the same value.
    /// </summary>
    public enum CardAuthStatus
    {
        OK = 0,
        Ok = OK,
        Success = OK,
        Verified = OK,
        OperationSuccessful = OK,

        /// <summary>
        /// Wrong PIN; tries remain.
        /// </summary>
        WrongEntry = 1,
        WrongPin = WrongEntry,
        VerificationError = WrongEntry,
        Forbidden = WrongEntry,
        KeyNotFoundOrCredentialsNotEmptyOrAuthenticationFailed = WrongEntry,

        /// <summary>
        /// No tries remain (the authenticating PIN is blocked).
        /// </summary>
        Blocked = 2,
        Locked = Blocked,
        SystemPinLocked = Blocked,
        BlockedDuringUnblocking = Blocked,
        KeyNotFoundOrCredentialsEmptyOrAuthenticationNotAllowed = Blocked,

        /// <summary>
        /// The user cancelled the PIN entry.
        /// </summary>
        CancelByUser = 3,
        CancelledByUser = CancelByUser,
        Failed = CancelByUser,
        Deactivated = CancelByUser,
        UnknownUnblockPinMode = CancelByUser,
        UnknownResponse = CancelByUser,

        /// <summary>
        /// The PIN entry timed out.
        /// </summary>
        CancelByTimeout = 4,
        Timeout = CancelByTimeout
    }
}
