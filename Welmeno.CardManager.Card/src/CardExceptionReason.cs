namespace Welmeno.CardManager.Card
{
    /// <summary>
    /// Reason of a <see cref="CardException"/>.
    /// </summary>
    public enum CardExceptionReason
    {
        /// <summary>
        /// The user cancelled the PIN entry or the operation.
        /// </summary>
        CancelByUser = 1,
        /// <summary>
        /// The PIN entry timed out.
        /// </summary>
        CancelByTimeout = 2,
        /// <summary>
        /// The certificate's public key is not the key on the card.
        /// </summary>
        PublicKeyNotMatch = 3,
        CertificateInvalidFormat = 4,
        PfxInvalidPassword = 5,
        PfxInvalidFormat = 6,
        KeyAlreadyLoaded = 7,
        PinIncorrect = 8,
        SmartCardOperationFailed = 9,

        // The callers' other names for the reasons above; each is the same value. ToString() of a
        // value with several names returns the one the runtime's binary search over its sorted
        // names hits first; this order makes that the name above, which error messages show.
        UserDeniedAccess = CancelByUser,
        UserCanceled = CancelByUser,
        UserCancel = CancelByUser,
        InvalidCertificate = PfxInvalidFormat,
        LogonRequired = CancelByUser,
        AuthenticationFailed = CancelByUser,
        KeyImportInvalidData = PfxInvalidFormat,
        IncorrectDataFormat = CertificateInvalidFormat,
        CancelledByUser = CancelByUser,
        InvalidPassword = PfxInvalidPassword,
        UserCancelledOperation = CancelByUser,
        KeyImportInvalidPassword = PfxInvalidPassword,
        CertificateNotMatchKey = PublicKeyNotMatch,
        WaitTimeoutExpired = CancelByTimeout,
        OperationCancelled = CancelByUser,
        OperationInterruptedByUser = CancelByUser,
    }
}
