// Stand-in for CERTENROLLLib.EncodingType (CertEnroll COM interop): the string encodings of binary data.
namespace CERTENROLLLib;

/// <summary>
/// How binary data is written as a string; the values equal CertEnroll's.
/// </summary>
[Flags]
public enum EncodingType
{
    /// <summary>Base64.</summary>
    XCN_CRYPT_STRING_BASE64 = 0x1,

    /// <summary>Hexadecimal bytes separated by spaces.</summary>
    XCN_CRYPT_STRING_HEX = 0x4,

    /// <summary>No line breaks.</summary>
    XCN_CRYPT_STRING_NOCRLF = 0x40000000
}
