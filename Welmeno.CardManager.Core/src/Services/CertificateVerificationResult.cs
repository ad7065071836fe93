using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Třída reprezentující výsledek verifikace řetězce certifikátu
    /// </summary>
    public class CertificateVerificationResult
    {
        /// <summary>
        /// Indikuje, zda se podařilo úspěšně dokončit verifikaci řetězce
        /// </summary>
        public Boolean IsValid { get;  internal set; }

        /// <summary>
        /// Chybové hlášení
        /// </summary>
        public String[] Messages { get; internal set; }

        /// <summary>
        /// Raw chain status entries. ToString does not include them.
        /// </summary>
        public X509ChainStatus[] ChainStatus { get; internal set; }

        public override String ToString()
        {
            // Null Messages gives empty braces. Messages "a" and "b" give
            // "IsValid=False,Messages={a,b}".
            var message = this.Messages == null ? string.Empty : String.Join(",", this.Messages.Select(s => s.ToString()).ToArray()) ?? "";

            return $"IsValid={this.IsValid},Messages={{{message}}}";
        }
    }
}
