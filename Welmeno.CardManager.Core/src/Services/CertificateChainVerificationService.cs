using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Implementation of the certificate chain verification service.
    /// </summary>
    [LoggingAspect]
    public class CertificateChainVerificationService : ICertificateChainVerificationService
    {
        #region Properties

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public ILogger Logger { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="CertificateChainVerificationService" /> class.
        /// </summary>
        public CertificateChainVerificationService()
        {
            // Property injection may replace this; the default keeps Verify from failing on a
            // missing logger.
            Logger = NullLogger.Instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the default chain policy to be used during verification.
        /// </summary>
        /// <returns>Default chain policy.</returns>
        private X509ChainPolicy GetDefaultChainPolicy()
        {
            // Online revocation checks for every certificate in the chain. They need network
            // access, and revocation that cannot be checked makes the chain fail.
            return new X509ChainPolicy
            {
                RevocationMode = X509RevocationMode.Online,
                RevocationFlag = X509RevocationFlag.EntireChain
            };
        }

        /// <summary>
        /// Verifies the certificate using default chain policy.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>Verification result.</returns>
        public CertificateVerificationResult Verify(X509Certificate2 certificate)
        {
            return Verify(certificate, GetDefaultChainPolicy());
        }

        /// <summary>
        /// Verifies the certificate using chain policy.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chainPolicy">The chain policy.</param>
        /// <returns></returns>
        public CertificateVerificationResult Verify(X509Certificate2 certificate, X509ChainPolicy chainPolicy)
        {
            // A null certificate throws ArgumentNullException before any chain is built.
            Guard.ThrowIfNull(certificate, nameof(certificate));

            using var x509Chain = new X509Chain
            {
                ChainPolicy = chainPolicy
            };

            CertificateVerificationResult result = null;
            // On success ChainStatus and Messages are not set on the result.
            if (x509Chain.Build(certificate))
            {
                result = new CertificateVerificationResult { IsValid = true };
            }
            else
            {
                // One status entry per problem; Messages holds their StatusInformation text in the
                // same order.
                var chainStatus = x509Chain.ChainStatus;
                result = new CertificateVerificationResult
                {
                    IsValid = false,
                    ChainStatus = chainStatus,
                    Messages = x509Chain?.ChainStatus?.Select(s => s.StatusInformation)?.ToArray()
                };
            }
            // Logged at debug level with the result's own string form.
            Logger.Debug($"Certificate verification result: {result}");
            return result;
        }

        #endregion
    }
}
