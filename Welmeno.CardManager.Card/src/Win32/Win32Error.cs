namespace Welmeno.CardManager.Card.Win32
{
    public static class Win32Error
    {
        /// <summary>
        /// Win32 facility code placed in bits 16 to 26 when an error is wrapped as an HRESULT.
        /// </summary>
        private const int FACILITY_WIN32 = 7;

        // Windows API error codes
        // https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes
        // https://learn.microsoft.com/en-us/windows/win32/seccrypto/common-hresult-values
        // https://learn.microsoft.com/en-us/windows/win32/secauthn/minidriver-return-codes
        // https://learn.microsoft.com/en-us/windows/win32/seccrypto/pc-sc#return-values

        public const int ERROR_SUCCESS = 0x0000; // 0 (decimal)
        public const int ERROR_INVALID_FUNCTION = 0x0001; // 1 (decimal)
        public const int ERROR_FILE_NOT_FOUND = 0x0002; // 2 (decimal)
        public const int ERROR_INVALID_DATA = 0x000D; // 13 (decimal)
        public const int ERROR_NOT_SUPPORTED = 0x0032; // 50 (decimal)
        public const int ERROR_INVALID_PASSWORD = 0x0056; // 86 (decimal)
        public const int ERROR_INSUFFICIENT_BUFFER = 0x007A; // 122 (decimal)
        public const int ERROR_MOD_NOT_FOUND = 0x007E; // 126 (decimal)
        public const int ERROR_PROC_NOT_FOUND = 0x007F; // 127 (decimal)
        public const int ERROR_ALREADY_INITIALIZED = 0x04DF; // 1247 (decimal)

        public const int NTE_BAD_KEY = unchecked((int)0x80090003); // -2146893821 (decimal) = 0x80090003 (hexadecimal)
        public const int NTE_BAD_DATA = unchecked((int)0x80090005); // -2146893819 (decimal) = 0x80090005 (hexadecimal)
        public const int NTE_BAD_SIGNATURE = unchecked((int)0x80090006); // -2146893818 (decimal) = 0x80090006 (hexadecimal)
        public const int NTE_NO_KEY = unchecked((int)0x8009000D); // -2146893811 (decimal) = 0x8009000D (hexadecimal)
        public const int NTE_NOT_FOUND = unchecked((int)0x80090011); // -2146893807 (decimal) = 0x80090011 (hexadecimal)
        public const int NTE_BAD_KEYSET = unchecked((int)0x80090016); // -2146893802 (decimal) = 0x80090016 (hexadecimal)
        public const int NTE_BUFFER_TOO_SMALL = unchecked((int)0x80090028); // -2146893784 (decimal) = 0x80090028 (hexadecimal)
        public const int NTE_NO_MORE_ITEMS = unchecked((int)0x8009002A); // -2146893782 (decimal) = 0x8009002A (hexadecimal)
        public const int NTE_NOT_SUPPORTED = unchecked((int)0x80090029); // -2146893783 (decimal) = 0x80090029 (hexadecimal)

        public const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004); // -2146885628 (decimal) = 0x80092004 (hexadecimal)
        public const int CRYPT_E_EXISTS = unchecked((int)0x80092005); // -2146885627 (decimal) = 0x80092005 (hexadecimal)
        public const int CRYPT_E_NO_MATCH = unchecked((int)0x80092009); // -2146885623 (decimal) = 0x80092009 (hexadecimal)

        public const int SCARD_S_SUCCESS = 0x00000000; // 0 (decimal)
        public const int SCARD_E_CANCELLED = unchecked((int)0x80100002); // -2146435070 (decimal) = 0x80100002 (hexadecimal)
        public const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004); // -2146435068 (decimal) = 0x80100004 (hexadecimal)
        public const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008); // -2146435064 (decimal) = 0x80100008 (hexadecimal)
        public const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A); // -2146435062 (decimal) = 0x8010000A (hexadecimal)
        public const int SCARD_E_SHARING_VIOLATION = unchecked((int)0x8010000B); // -2146435061 (decimal) = 0x8010000B (hexadecimal)
        public const int SCARD_E_INVALID_VALUE = unchecked((int)0x80100011); // -2146435055 (decimal) = 0x80100011 (hexadecimal)
        public const int SCARD_E_NOT_TRANSACTED = unchecked((int)0x80100016); // -2146435050 (decimal) = 0x80100016 (hexadecimal)
        public const int SCARD_E_CARD_UNSUPPORTED = unchecked((int)0x8010001C); // -2146435044 (decimal) = 0x8010001C (hexadecimal)
        public const int SCARD_E_UNEXPECTED = unchecked((int)0x8010001F); // -2146435041 (decimal) = 0x8010001F (hexadecimal)
        public const int SCARD_E_UNSUPPORTED_FEATURE = unchecked((int)0x80100022); // -2146435038 (decimal) = 0x80100022 (hexadecimal)
        public const int SCARD_E_FILE_NOT_FOUND = unchecked((int)0x80100024); // -2146435036 (decimal) = 0x80100024 (hexadecimal)
        public const int SCARD_E_NO_SUCH_CERTIFICATE = unchecked((int)0x8010002C); // -2146435028 (decimal) = 0x8010002C (hexadecimal)
        public const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E); // -2146435026 (decimal) = 0x8010002E (hexadecimal)
        public const int SCARD_E_NO_KEY_CONTAINER = unchecked((int)0x80100030); // -2146435024 (decimal) = 0x80100030 (hexadecimal)
        public const int SCARD_W_UNRESPONSIVE_CARD = unchecked((int)0x80100066); // -2146434970 (decimal) = 0x80100066 (hexadecimal)
        public const int SCARD_W_RESET_CARD = unchecked((int)0x80100068); // -2146434968 (decimal) = 0x80100068 (hexadecimal)
        public const int SCARD_W_REMOVED_CARD = unchecked((int)0x80100069); // -2146434967 (decimal) = 0x80100069 (hexadecimal)
        public const int SCARD_W_WRONG_CHV = unchecked((int)0x8010006B); // -2146434965 (decimal) = 0x8010006B (hexadecimal)
        public const int SCARD_W_CHV_BLOCKED = unchecked((int)0x8010006C); // -2146434964 (decimal) = 0x8010006C (hexadecimal)
        public const int SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E); // -2146434962 (decimal) = 0x8010006E (hexadecimal)

        /// <summary>
        /// Maps a positive Win32 code to an HRESULT, e.g. 2 becomes 0x80070002; zero and values
        /// already negative, such as HRESULTs, pass through unchanged.
        /// </summary>
        public static int GetHResult(int x)
        {
            if (x > 0)
            {
                // Only the low 16 bits of the code are kept, so larger codes lose their upper
                // bits.
                return (x & 0xFFFF) | (FACILITY_WIN32 << 16) | unchecked((int)0x80000000);
            }

            return x;
        }
    }
}
