/*
 * Immutable carrier of the hash algorithm and salt size for PSS padding; a null hash is rejected,
 * while any salt size, including zero, is stored unchecked.
 */
using System;
using System.Security.Cryptography;

namespace Welmeno.CardManager.Card
{
    public class PaddingInfoPss
    {
        public CngAlgorithm HashAlgorithm { get; private set; }
        public uint SaltSize { get; private set; }

        public PaddingInfoPss(CngAlgorithm hashAlgorithm, uint saltSize)
        {
            if (hashAlgorithm == null)
            {
                throw new ArgumentNullException("hashAlgorithm");
            }

            HashAlgorithm = hashAlgorithm;
            SaltSize = saltSize;
        }
    }
}
