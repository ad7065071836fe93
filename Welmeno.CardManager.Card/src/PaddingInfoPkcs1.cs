/*
 * Immutable carrier of the hash algorithm for PKCS #1 padding; the constructor rejects null, so
 * HashAlgorithm is never null.
 */
using System;
using System.Security.Cryptography;

namespace Welmeno.CardManager.Card
{
    public class PaddingInfoPkcs1
    {
        public CngAlgorithm HashAlgorithm { get; private set; }

        public PaddingInfoPkcs1(CngAlgorithm hashAlgorithm)
        {
            if (hashAlgorithm == null)
            {
                throw new ArgumentNullException("hashAlgorithm");
            }

            HashAlgorithm = hashAlgorithm;
        }
    }
}
