/*
 * Holds shared constants for the card file layout, cache flags, structure versions and PIN limits,
 * plus helpers that treat a uint as a bit set of PIN ids, one bit per id.
 */
namespace Welmeno.CardManager.Card.Win32.MD
{
    internal static class MdUtil
    {
        // consts
        internal const string szBASE_CSP_DIR = "mscp"; // Base CSP directory
        internal const string szCACHE_FILE = "cardcf";
        internal const string szCONTAINER_MAP_FILE = "cmapfile";
        internal const string szROOT_STORE_FILE = "msroots";

        // Defines for the fFlags member of CACHE_FILE_FORMAT
        internal const uint FLAG_CACHE_FILE_PINS_FRESHNESS = 0x00000001;
        internal const uint FLAG_CACHE_FILE_CONTAINERS_FRESHNESS = 0x00000002;
        internal const uint FLAG_CACHE_FILE_FILES_FRESHNESS = 0x00000004;

        // Defines for the version number in relevant structures
        internal const uint PIN_INFO_CURRENT_VERSION = 6;
        internal const uint PIN_CACHE_POLICY_CURRENT_VERSION = 6;
        internal const uint CARD_FREE_SPACE_INFO_CURRENT_VERSION = 1;
        internal const uint CARD_CACHE_FILE_CURRENT_VERSION = 1;
        internal const uint CARD_CAPABILITIES_CURRENT_VERSION = 1;

        // Flags for the MD_CHANGE_PIN_STRUCTURE's dwFlags member.
        internal const uint PIN_CHANGE_FLAG_UNBLOCK = 0x00000001;
        internal const uint PIN_CHANGE_FLAG_CHANGEPIN = 0x00000002;

        // limits
        internal const uint MAX_PINS = 8;
        /// <summary>
        /// 39 characters plus the terminating null fill 40 bytes, the size of
        /// CUSTOM_CONTAINER_INFO.Name.
        /// </summary>
        internal const int MAX_CONTAINER_NAME_LEN = 39; // null terminated

        // Defines for the dwFlags member
        internal const int CONTAINER_MAP_VALID_CONTAINER = 1;
        internal const int CONTAINER_MAP_DEFAULT_CONTAINER = 2;
        /// <summary>
        /// Maps a PIN id to its bit: id 2 gives 1 &lt;&lt; 2 = 0x4. C# uses only the low five bits
        /// of an int shift count, so id 32 wraps to 0x1.
        /// </summary>
        internal static uint CreatePinSet(uint pinId)
        {
            return 1u << (int)pinId;
        }
        internal static uint CreatePinSet(PIN_ID pinId)
        {
            return MdUtil.CreatePinSet((uint)pinId);
        }
        /// <summary>
        /// Tests one bit: pinSet 0x5 with id 2 gives 0x5 &amp; 0x4 = 4, so true; with id 1 it gives
        /// 0, so false.
        /// </summary>
        internal static bool IsPinSet(uint pinSet, uint pinId)
        {
            return (pinSet & MdUtil.CreatePinSet(pinId)) > 0u;
        }
        internal static bool IsPinSet(uint pinSet, PIN_ID pinId)
        {
            return MdUtil.IsPinSet(pinSet, (uint)pinId);
        }
    }
}
