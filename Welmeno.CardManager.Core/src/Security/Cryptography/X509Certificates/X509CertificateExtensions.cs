using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Welmeno.NtdsCaSecurityExt;

namespace Welmeno.CardManager.Security.Cryptography.X509Certificates
{
  /// <summary>
  /// Tato třída zajišťuje běžné operace s X509 certifikáty
  /// </summary>
  public static class X509CertificateExtensions
  {
    /// <summary>
    /// Pomocná metoda pro hledání rozšíření x509 certifikátu
    /// </summary>
    /// <typeparam name="T">Typ hledaného rozšíření</typeparam>
    /// <param name="extensionCollection">Kolekce rozšíření</param>
    /// <returns>Extension</returns>
    public static T FindExtension<T>(this X509ExtensionCollection extensionCollection) where T : X509Extension
    {
      // Returns null when no extension of type T is present, because FirstOrDefault yields null
      // and the cast keeps it.
      return (T)extensionCollection.Cast<X509Extension>().FirstOrDefault(e => e is T);
    }

    /// <summary>
    /// Vrátí rozšíření certifikátu podle OID
    /// </summary>
    public static X509Extension FindExtension(this X509ExtensionCollection extensionCollection, string oid)
    {
      foreach (X509Extension extension in extensionCollection)
      {
        // Compared with ordinal, case-sensitive equality, so the OID must be given in exact dotted
        // form.
        if (extension.Oid.Value.Equals(oid))
        {
          return extension;
        }
      }

      return null;
    }

    /// <summary>
    /// Zvaliduje, zda se certifikát nenachází v předexpirační době
    /// </summary>
    /// <param name="cert">Certifikát k validaci</param>
    /// <param name="daysBeforeExpire">Look up in days</param>
    /// <returns>True pokud se certifikát brzo vyprší</returns>
    public static bool IsNearByExpiration(this X509Certificate2 cert, int daysBeforeExpire = Constants.CertificateDaysBeforeExpire)
    {
      DateTime now = DateTime.Now;
      // A certificate outside its validity window (not yet valid or already expired) is never
      // reported as near expiry.
      bool isExpired = (cert.NotBefore > now || cert.NotAfter < now);
      DateTime expirationDate = now.AddDays(daysBeforeExpire);

      // With the default of 21 days, a certificate valid until the 20th day from now returns true,
      // and one valid until the 30th returns false.
      return !isExpired && expirationDate > cert.NotAfter;
    }

    /// <summary>
    /// Metoda vrací rozšířené používání certifikátu
    /// </summary>
    /// <param name="cert">Certifikát</param>
    public static string GetExtendedKeyUsage(this X509Certificate2 cert)
    {
      StringBuilder sb = new StringBuilder();

      X509EnhancedKeyUsageExtension key = cert.Extensions.FindExtension<X509EnhancedKeyUsageExtension>();

      if (key != null)
      {
        foreach (Oid info in key.EnhancedKeyUsages)
        {
          if (info != null)
          {
            // Each usage is written on its own line; Trim removes the final line break, and no
            // usage gives an empty string.
            sb.AppendLine(info.FriendlyName);
          }
        }
      }

      return sb.ToString().Trim();
    }

    /// <summary>
    /// Metoda vrací ve stringu objectSID (1.3.6.1.4.1.311.25.2) pokud je v extension. Jinak je null.
    /// </summary>
    public static string GetObjectSid(this X509Certificate2 certificate)
    {
      X509Extension nextExtension = certificate.Extensions.Cast<X509Extension>()
            .FirstOrDefault(x => x.Oid?.Value == "1.3.6.1.4.1.311.25.2");
      string sid = null;

      if (nextExtension != null)
      {
        // The extension's own parser reads the SID; null is returned when the certificate has no
        // such extension.
        NtdsCaSecurityExtension objectSidExtension = new NtdsCaSecurityExtension(nextExtension.RawData, nextExtension.Critical);
        sid = objectSidExtension.ObjectSid; 
      }

      return sid;
    }

    /// <summary>
    /// Metoda zajištuje získání jména šablony z certifikátu.
    /// </summary>
    /// <param name="cert">Certifikát</param>
    /// <returns>Jméno/název šablony pokud je v certifikátu zabudován</returns>
    public static string GetTemplateName(this X509Certificate2 cert)
    {
      Guard.ThrowIfNull(cert, nameof(cert));

      foreach (X509Extension extension in cert.Extensions)
      {
        // Two template OIDs are checked; whichever appears first in the extension list is used.
        if (extension.Oid.Value == "1.3.6.1.4.1.311.21.7" ||
            extension.Oid.Value == "1.3.6.1.4.1.311.20.2")
        {
          AsnEncodedData asndata = new AsnEncodedData(extension.Oid, extension.RawData);
          return ParseTemplateValue(asndata.Format(false));
        }
      }

      return null;
    }

    /// <summary>
    /// Takes the text inside the last parentheses, e.g. "Template=Foo(1.2.3)" gives "1.2.3";
    /// otherwise takes the text between the first "=" and the first ",".
    /// </summary>
    private static string ParseTemplateValue(string value)
    {
      int pos = value.LastIndexOf("(", StringComparison.Ordinal) + 1;

      if (pos == 0)
      {
        pos = value.IndexOf("=", StringComparison.Ordinal) + 1;

        if (pos > 0)
        {
          // If there is an "=" but no "," after it, the length goes negative and Substring throws.
          return value.Substring(pos, value.IndexOf(",", StringComparison.Ordinal) - pos);
        }
      }
      else
      {
        return value.Substring(pos, value.LastIndexOf(")", StringComparison.Ordinal) - pos);
      }

      // Neither "(" nor "=" was found, so the formatted text is returned unchanged.
      return value;
    }

    /// <summary>
    /// Metoda, verifyikující jestli je daný certifikát self-signed
    /// </summary>
    public static bool IsSelfSigned(this X509Certificate2 cert)
    {
      // Compares the encoded names byte for byte, so two names that read the same but are encoded
      // differently do not match.
      return cert.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData);
    }

    /// <summary>
    /// Metoda zajištujicí si zjištění jestli je daný certifikát typický root certifikát.
    /// </summary>
    public static bool IsTypicalRootCertificate(this X509Certificate2 cert)
    {
      // All three tests must hold: same subject and issuer text, same raw name bytes, and a basic
      // constraints extension that marks a CA.
      return cert.Subject == cert.Issuer &&
        cert.IsSelfSigned() &&
        cert.Extensions.FindExtension("2.5.29.19") is X509BasicConstraintsExtension ext && ext.CertificateAuthority;
    }
  }
}
