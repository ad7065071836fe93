// Stand-in for CERTENROLLLib.CAlternativeName, CAlternativeNames and CObjectId (CertEnroll COM interop):
// one decoded alternative name, the list of them, and an object identifier.
using System.Text;

namespace CERTENROLLLib;

/// <summary>
/// An object identifier.
/// </summary>
public class CObjectId
{
    internal CObjectId(string value) => Value = value;

    /// <summary>The dotted OID.</summary>
    public string Value { get; }
}

/// <summary>
/// One alternative name.
/// </summary>
public class CAlternativeName
{
    private readonly byte[] rawData;

    internal CAlternativeName(AlternativeNameType type, byte[] rawData, string strValue, string objectId)
    {
        Type = type;
        this.rawData = rawData;
        this.strValue = strValue;
        ObjectId = objectId == null ? null : new CObjectId(objectId);
    }

    /// <summary>The kind of name.</summary>
    public AlternativeNameType Type { get; }

    /// <summary>The text of an e-mail, DNS, URL or user principal name; null for other kinds.</summary>
    public string strValue { get; }

    /// <summary>The type of an other name, or the registered ID.</summary>
    public CObjectId ObjectId { get; }

    /// <summary>
    /// The binary value (directory name DER, IP address bytes, GUID bytes, other name value DER) written in the given encoding.
    /// </summary>
    public string get_RawData(EncodingType encoding)
    {
        if (rawData == null)
        {
            throw new InvalidOperationException($"Alternative name {Type} has no binary value.");
        }

        if ((encoding & EncodingType.XCN_CRYPT_STRING_HEX) == EncodingType.XCN_CRYPT_STRING_HEX)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < rawData.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append((encoding & EncodingType.XCN_CRYPT_STRING_NOCRLF) == 0 && i % 16 == 0 ? "\r\n" : " ");
                }

                sb.Append(rawData[i].ToString("x2"));
            }

            if ((encoding & EncodingType.XCN_CRYPT_STRING_NOCRLF) == 0)
            {
                sb.Append("\r\n");
            }

            return sb.ToString();
        }

        if ((encoding & EncodingType.XCN_CRYPT_STRING_BASE64) == EncodingType.XCN_CRYPT_STRING_BASE64)
        {
            var base64 = Convert.ToBase64String(rawData);
            return (encoding & EncodingType.XCN_CRYPT_STRING_NOCRLF) == 0 ? base64 + "\r\n" : base64;
        }

        throw new ArgumentException($"Unsupported encoding {encoding}.", nameof(encoding));
    }
}

/// <summary>
/// The alternative names of an extension, in encoded order.
/// </summary>
public class CAlternativeNames
{
    private readonly List<CAlternativeName> names;

    internal CAlternativeNames(List<CAlternativeName> names) => this.names = names;

    /// <summary>The number of names.</summary>
    public int Count => names.Count;

    /// <summary>The name at the given position.</summary>
    public CAlternativeName this[int index] => names[index];
}
