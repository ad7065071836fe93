/*
 * Classifies a certificate verification result by scanning its chain status entries for groups of
 * X509ChainStatusFlags: path and trust faults, revocation that could not be determined, confirmed
 * revocation, and time validity. Each method returns false when ChainStatus is null. Otherwise it
 * returns true when any entry carries at least one flag of its group, tested with HasAnyFlag.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Extensions
{
    public static class CertificateVerificationResultExtensions
    {
        public static bool CertificateHasInvalidPathFlag(this CertificateVerificationResult result)
        {
            Guard.ThrowIfNull(result, nameof(result));
            // The `is { }` pattern is a null check, so Any never runs on a null array. For
            // example, an entry with PartialChain | RevocationStatusUnknown makes both this method
            // and CertificateHasInvalidRevocationStatusFlag return true.
            return result.ChainStatus is { } && result.ChainStatus.Any(cs => cs.Status.HasAnyFlag(
                X509ChainStatusFlags.Cyclic,
                X509ChainStatusFlags.InvalidBasicConstraints,
                X509ChainStatusFlags.InvalidExtension,
                X509ChainStatusFlags.InvalidNameConstraints,
                X509ChainStatusFlags.InvalidPolicyConstraints,
                X509ChainStatusFlags.NotSignatureValid,
                X509ChainStatusFlags.PartialChain,
                X509ChainStatusFlags.UntrustedRoot));
        }

        /// <summary>
        /// Covers a revocation status that could not be established, offline or unknown.
        /// CertificateIsRevoked does not report this case.
        /// </summary>
        public static bool CertificateHasInvalidRevocationStatusFlag(this CertificateVerificationResult result)
        {
            Guard.ThrowIfNull(result, nameof(result));
            return result.ChainStatus is { } && result.ChainStatus.Any(cs => cs.Status.HasAnyFlag(
                X509ChainStatusFlags.OfflineRevocation,
                X509ChainStatusFlags.RevocationStatusUnknown));
        }

        public static bool CertificateIsRevoked(this CertificateVerificationResult result)
        {
            Guard.ThrowIfNull(result, nameof(result));
            return result.ChainStatus is { } && result.ChainStatus.Any(
                cs => cs.Status.HasAnyFlag(X509ChainStatusFlags.Revoked));
        }

        public static bool CertificateIsTimeInvalid(this CertificateVerificationResult result)
        {
            Guard.ThrowIfNull(result, nameof(result));
            return result.ChainStatus is { } && result.ChainStatus.Any(
                cs => cs.Status.HasAnyFlag(X509ChainStatusFlags.NotTimeValid));
        }
    }
}
