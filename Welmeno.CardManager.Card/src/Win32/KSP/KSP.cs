namespace Welmeno.CardManager.Card.Win32.KSP
{
    /// <summary>
    /// Properties and result codes of the Microsoft Smart Card Key Storage Provider (ncrypt.h,
    /// winerror.h) that the card service uses.
    /// </summary>
    public static class KSP
    {
        public const string NCRYPT_HWND_PROPERTY = "HWND Handle";
        public const string NCRYPT_USE_CONTEXT_PROPERTY = "Use Context";
        public const string NCRYPT_LENGTH_PROPERTY = "Length";
        public const string NCRYPT_KEY_USAGE_PROPERTY = "Key Usage";
        public const string NCRYPT_SMART_CARD_READER_PROPERTY = "SmartCardReader";
        public const string NCRYPT_SMART_CARD_CERTIFICATE_PROPERTY = "SmartCardKeyCertificate";
        public const string NCRYPT_SMARTCARD_ROOT_CERT_STORE_PROPERTY = "SmartCardRootCertStore";

        /// <summary>
        /// The data was invalid.
        /// </summary>
        public const int NTE_BAD_DATA = unchecked((int)0x80090005);
        /// <summary>
        /// The card cannot be accessed because of an incorrect PIN.
        /// </summary>
        public const int SCARD_W_WRONG_CHV = unchecked((int)0x8010006B);
        /// <summary>
        /// The maximum number of PIN entry attempts has been reached.
        /// </summary>
        public const int SCARD_W_CHV_BLOCKED = unchecked((int)0x8010006C);
    }

    /// <summary>
    /// Names of the NCrypt properties read from and written to keys and providers.
    /// </summary>
    public static class NCryptPropertyIdentifiers
    {
        public const string NCRYPT_ALGORITHM_GROUP_PROPERTY = "Algorithm Group";
        public const string NCRYPT_ALGORITHM_PROPERTY = "Algorithm Name";
        public const string NCRYPT_LENGTH_PROPERTY = "Length";
        public const string NCRYPT_PIN_PROPERTY = "SmartCardPin";
        public const string NCRYPT_SMART_CARD_READER_PROPERTY = "SmartCardReader";
        public const string NCRYPT_SMART_CARD_CERTIFICATE_PROPERTY = "SmartCardKeyCertificate";
    }

    /// <summary>
    /// dwFlags values of NCryptSignHash, NCryptEncrypt, NCryptDecrypt and NCryptExportKey.
    /// </summary>
    public static class NCryptFlagsIdentifiers
    {
        public const uint NO_FLAGS = 0x00000000;
        public const uint BCRYPT_PAD_PKCS1 = 0x00000002;
        public const uint BCRYPT_PAD_PSS = 0x00000008;
    }

    /// <summary>
    /// Key blob types of NCryptExportKey.
    /// </summary>
    public static class NCryptTypeIdentifiers
    {
        public const string NCRYPT_RSAPUBLIC_BLOB = "RSAPUBLICBLOB";
        public const string NCRYPT_ECCPUBLIC_BLOB = "ECCPUBLICBLOB";
    }

    /// <summary>
    /// NTE_* results of the NCrypt functions.
    /// </summary>
    public static class NCryptStatusCode
    {
        /// <summary>
        /// The requested operation is not supported.
        /// </summary>
        public const int NTE_NOT_SUPPORTED = unchecked((int)0x80090029);
    }
}
