/*
 * Mirrors a native card-container record field by field in sequential layout so it can be
 * marshaled: numeric fields, six flags marshaled as 4-byte Win32 BOOLs, and a fixed 40-byte name
 * that GetName turns into a string.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Welmeno.CardManager.Card.Win32.MD
{
    // CUSTOM CARD CONTAINER INFO param
    [StructLayout(LayoutKind.Sequential)]
    public struct CUSTOM_CONTAINER_INFO
    {
        public uint Version;
        public uint Index;
        public uint KeySize;
        public CUSTOM_CARD_CONTAINER_INFO_KEY_TYPE KeyType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AllowSign;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AllowDecrypt;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AllowKeyGen;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AllowKeyImp;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsValid;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsDefault;
        /// <summary>
        /// The marshaler copies exactly 40 bytes here, so the array must hold 40 bytes when the
        /// struct is passed to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] Name;

        public string GetName()
        {
            // Decodes with code page 1250, then TrimEnd strips trailing '\0' padding; an all-zero
            // name becomes an empty string and is returned as null.
            string text = Encoding.GetEncoding(1250).GetString(Name);
            text = text.TrimEnd(new char[1]);
            if (text.Length <= 0)
            {
                return null;
            }
            return text;
        }
    }
}
