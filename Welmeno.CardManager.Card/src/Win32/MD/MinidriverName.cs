/*
 * Property-name strings passed to minidriver property calls: MinidriverPropertyName holds the
 * standard card and container names, and MinidriverCustomPropertyName holds card-specific ones.
 * Names are sent as written, so changing any character stops the minidriver from recognizing the
 * property.
 */
namespace Welmeno.CardManager.Card.Win32.MD
{
    public static class MinidriverCustomPropertyName
    {
        public const string CUSTOM_CP_CARD_CONTAINER_DEFAULT_STATUS = "Welmeno Custom Container Default Status";
        public const string CUSTOM_CP_CARD_CONTAINERS_INFO = "Welmeno Custom Containers Info";

        public const string CUSTOM_CP_CARD_PINS_INFO = "Welmeno Custom Pins Info";

        public const string CUSTOM_CP_CARD_READER_TYPE = "Welmeno Custom Reader Type";

        public const string CUSTOM_CP_CARD_TYPE = "Welmeno Custom Card Type";
        public const string CUSTOM_CP_CARD_FEATUTES = "Welmeno Custom Card Features";

        public const string CUSTOM_CP_CARD_OPERATION_REINIT_NO_AUTHENTICATION = "Welmeno Custom Operation Reinit No Authentication";

        public const string CUSTOM_CP_CARD_OPERATION_REINIT = "Welmeno Custom Operation Reinit";

        /// <summary>
        /// These two names have no Welmeno prefix, unlike the others, and must stay as written to
        /// match.
        /// </summary>
        public const string CUSTOM_CP_CARD_SERIAL_NUMBER_FULL = "Custom Card Serial Number Full";

        public const string CUSTOM_CP_CARD_FORCE_KOV_DATA = "Custom Force KOV Data";
    }

    public static class MinidriverPropertyName
    {
        // container properties
        public const string CCP_CONTAINER_INFO = "Container Info";
        public const string CCP_PIN_IDENTIFIER = "PIN Identifier";
        public const string CCP_ASSOCIATED_ECDH_KEY = "Associated ECDH Key";

        // card properties
        public const string CP_CARD_FREE_SPACE = "Free Space";
        /// <summary>
        /// Its value has the CARD_CAPABILITIES layout, and the Free Space value above has the
        /// CARD_FREE_SPACE_INFO layout.
        /// </summary>
        public const string CP_CARD_CAPABILITIES = "Capabilities";
        public const string CP_CARD_KEYSIZES = "Key Sizes";
        public const string CP_CARD_READ_ONLY = "Read Only Mode";
        public const string CP_CARD_CACHE_MODE = "Cache Mode";
        public const string CP_SUPPORTS_WIN_X509_ENROLLMENT = "Supports Windows x.509 Enrollment";

        /// <summary>
        /// Its value is a 16-byte GUID identifying the card.
        /// </summary>
        public const string CP_CARD_GUID = "Card Identifier";
        public const string CP_CARD_SERIAL_NO = "Card Serial Number";

        // PIN Properties
        public const string CP_CARD_PIN_INFO = "PIN Information";
        /// <summary>
        /// Its value is a bit set of PIN identifiers rather than a list of names.
        /// </summary>
        public const string CP_CARD_LIST_PINS = "PIN List";
        public const string CP_CARD_AUTHENTICATED_STATE = "Authenticated State";
        public const string CP_CARD_PIN_STRENGTH_VERIFY = "PIN Strength Verify";
        public const string CP_CARD_PIN_STRENGTH_CHANGE = "PIN Strength Change";
        public const string CP_CARD_PIN_STRENGTH_UNBLOCK = "PIN Strength Unblock";
        /// <summary>
        /// Its value is a window handle, set with a pointer-sized input rather than a byte buffer.
        /// </summary>
        public const string CP_PARENT_WINDOW = "Parent Window";
        public const string CP_PIN_CONTEXT_STRING = "PIN Context String";
    }
}
