namespace Welmeno.CardManager.X509
{
    /// <summary>
    /// Alternative name type; the values equal CertEnroll's AlternativeNameType, from which they are cast.
    /// </summary>
    public enum AltNameType
    {
        Undefined = 0,
        OtherName = 1,
        Rfc822Name = 2,
        DnsName = 3,
        X400Address = 4,
        DirectoryName = 5,
        EdiPartyName = 6,
        Url = 7,
        IpAddress = 8,
        RegisteredId = 9,
        Guid = 10,
        UserPrincipleName = 11
    }
}
