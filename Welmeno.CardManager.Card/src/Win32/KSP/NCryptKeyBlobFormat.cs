/*
 * Blob-type strings naming a key export or import layout; the legacy RSA private blob uses the
 * older CAPI structure.
 */
namespace Welmeno.CardManager.Card.Win32.KSP
{
    public static class NCryptKeyBlobFormat
    {
        public const string LEGACY_RSAPRIVATE_BLOB = "CAPIPRIVATEBLOB";
        public const string BCRYPT_ECCPRIVATE_BLOB = "ECCPRIVATEBLOB";
        public const string BCRYPT_RSAPUBLIC_BLOB = "RSAPUBLICBLOB";
        public const string BCRYPT_ECCPUBLIC_BLOB = "ECCPUBLICBLOB";
    }
}
