/*
 * Derives a subject key identifier as the uppercase hex SHA-1 hash of a card key's raw public key.
 */
using System;
using System.Security.Cryptography;

using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.Extensions
{
    public static class KeyInfoExtensions
    {
        public static string GetSubjectKeyIdentifier(this KeyInfo keyInfo)
        {
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));

            var rawPublicKey = keyInfo.RawPublicKey;

            using var digest = SHA1.Create();
            // BitConverter yields pairs like "0A-FF". Removing the dashes leaves 40 hex characters
            // for the 20-byte hash.
            return BitConverter.ToString(digest.ComputeHash(rawPublicKey))?.Replace("-", string.Empty);

        }
    }
}
