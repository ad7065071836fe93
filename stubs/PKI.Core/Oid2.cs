// Stand-in for PKI.Core's System.Security.Cryptography.Oid2 and OidGroupEnum:
// resolves an OID and its friendly name through System.Security.Cryptography.Oid.
namespace System.Security.Cryptography;

/// <summary>
/// The OID groups a lookup may search.
/// </summary>
public enum OidGroupEnum
{
    AllGroups = 0
}

/// <summary>
/// An object identifier with its friendly name.
/// </summary>
public class Oid2
{
    /// <summary>
    /// Resolves <paramref name="oid"/>, given as a dotted value or as a friendly name.
    /// </summary>
    /// <param name="oid">The dotted value or the friendly name.</param>
    /// <param name="group">The group searched; the local lookup searches every group.</param>
    /// <param name="searchInDirectory">Whether to search the directory too; the local lookup is all this replacement has.</param>
    public Oid2(string oid, OidGroupEnum group, bool searchInDirectory)
    {
        FriendlyName = new Oid(oid).FriendlyName;
    }

    /// <summary>The friendly name, or null when none is known.</summary>
    public string FriendlyName { get; }
}
