// Stand-in for CERTENROLLLib.AlternativeNameType (CertEnroll COM interop): the kinds of alternative name.
namespace CERTENROLLLib;

/// <summary>
/// Kind of alternative name; the values equal CertEnroll's.
/// </summary>
public enum AlternativeNameType
{
    XCN_CERT_ALT_NAME_UNKNOWN = 0,
    XCN_CERT_ALT_NAME_OTHER_NAME = 1,
    XCN_CERT_ALT_NAME_RFC822_NAME = 2,
    XCN_CERT_ALT_NAME_DNS_NAME = 3,
    XCN_CERT_ALT_NAME_X400_ADDRESS = 4,
    XCN_CERT_ALT_NAME_DIRECTORY_NAME = 5,
    XCN_CERT_ALT_NAME_EDI_PARTY_NAME = 6,
    XCN_CERT_ALT_NAME_URL = 7,
    XCN_CERT_ALT_NAME_IP_ADDRESS = 8,
    XCN_CERT_ALT_NAME_REGISTERED_ID = 9,
    XCN_CERT_ALT_NAME_GUID = 10,
    XCN_CERT_ALT_NAME_USER_PRINCIPLE_NAME = 11
}
