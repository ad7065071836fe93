namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Attribute types of a relative distinguished name, keyed in DistinguishedNameLight by their short names (E, CN, G, ...).
    /// </summary>
    public enum RelativeDistinguishedNameType
    {
        Email,
        CommonName,
        GivenName,
        SurName,
        Title,
        Initials,
        OrganizationalUnitName,
        OrganizationName,
        DomainComponent,
        StreetAddress,
        LocalityName,
        StateOrProvinceName,
        CountryName,
        UserId
    }

    /// <summary>
    /// Order of the components when a distinguished name is written out.
    /// </summary>
    public enum RelativeDistinguishedNameOrder
    {
        /// <summary>As parsed.</summary>
        Default,

        /// <summary>As parsed (network order).</summary>
        Network,

        /// <summary>Sorted by type, then by value.</summary>
        Alphabetical
    }
}
