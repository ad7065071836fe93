/*
 * Before a PFX key is imported, checks that the smart card can take it and throws an
 * ApplicationException with a user-facing message otherwise. EnsureCanImportPfx treats the key as
 * RSA, or as ECC for any other algorithm name, and checks that the card has a container of that
 * family. For ECC on listed card types it also requires the exact algorithm name to be allowed. It
 * then filters containers through IsContainerAvailableForKeyImport by flags, family and length,
 * and finally needs one of them flagged Empty. Unknown cards skip every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core;
using Castle.Core.Logging;

using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Extensions;

using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class PfxImportValidatorService : IPfxImportValidatorService
    {
        private const string RsaAlgorithmName = "RSA";
        private const string EccAlgorithmName = "ECC";

        public ILogger Logger { get; set; }

        /// <summary>
        /// Lists the ECC algorithm names accepted for each card type. A card type missing from the
        /// map accepts any ECC name, while SCOS43 maps to an empty array, so its ECC algorithm
        /// check always fails.
        /// </summary>
        private readonly IDictionary<CardType, string[]> supportedCardTypeEccKeyAlgorithms =
            new Dictionary<CardType, string[]>
            {
                [CardType.MCOS30_A] = new[]
                {
                    "ECDSA_P256",
                    "ECDSA_P384",
                    "ECDSA_P521",
                    "ECDH_P256",
                    "ECDH_P384",
                    "ECDH_P521"
                },
                [CardType.MCOS304] = new[]
                {
                    "ECDSA_P256",
                    "ECDSA_P384",
                    "ECDSA_P521",
                    "ECDH_P256",
                    "ECDH_P384",
                    "ECDH_P521"
                },
                [CardType.SCOS43] = new string[] { }
            };

        public PfxImportValidatorService()
        {
            this.Logger = NullLogger.Instance;
        }

        public void EnsureCanImportPfx(CardInfo cardInfo, [SkipLogging] Pfx pfx)
        {
            Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
            Guard.ThrowIfNull(pfx, nameof(pfx));

            // Returning here lets the import go ahead without any checks.
            if (cardInfo.IsUnknownCard())
            {
                this.Logger.Debug("IsUnknownCard - Bypassing: PfxImportValidatorService - EnsureCanImportPfx()");
                return;
            }
            
            var algorithm = pfx.Algorithm;

            bool isPfxKeyRsa = string.Equals(algorithm, RsaAlgorithmName, StringComparison.OrdinalIgnoreCase);
            // Any name other than RSA, compared case-insensitively, counts as ECC, including names
            // such as ECDSA_P256.
            bool isPfxKeyEcc = !isPfxKeyRsa;

            var algos = this.supportedCardTypeEccKeyAlgorithms.ContainsKey(cardInfo.Type) ? this.supportedCardTypeEccKeyAlgorithms[cardInfo.Type] : null;

            // These only show whether the card has any container of each family, whatever its
            // flags or free space.
            var rsa = cardInfo.KeyContainers.Any(c => string.Equals(c.Algorithm, RsaAlgorithmName, StringComparison.OrdinalIgnoreCase));
            var ecc = cardInfo.KeyContainers.Any(c => string.Equals(c.Algorithm, EccAlgorithmName, StringComparison.OrdinalIgnoreCase));

            // && binds tighter than ||. For example, an ECDSA_P384 key passes on an MCOS304 card
            // with an ECC container, but the same key fails on SCOS43 because its list is empty.
            // The ECC name match is exact and case-sensitive, unlike the RSA check.
            var algorithmSupported = isPfxKeyRsa && rsa ||
                                     isPfxKeyEcc && ecc && (algos == null || algos.Any(a => a == pfx.Algorithm));

            var keyLength = pfx.KeyLength;
            var containerAvailable = cardInfo.KeyContainers.Where(c => IsContainerAvailableForKeyImport(cardInfo, c, isPfxKeyRsa, keyLength)).ToList();

            // A missing family or algorithm and the lack of a container that fits flags and length
            // both give the same not-supported message. For RSA the message shows algorithm and
            // key length, for ECC only the algorithm.
            if (!algorithmSupported || !containerAvailable.Any())
            {
                this.Logger.Debug($"{nameof(this.EnsureCanImportPfx)}: algoritmus není podporován pro import (pfx.Algorithm={pfx.Algorithm}, pfx.KeyLength={pfx.KeyLength}, algorithmSupported={algorithmSupported}, isPfxKeyRsa={isPfxKeyRsa}, isPfxKeyEcc={isPfxKeyEcc}, rsaContainerExistsOnCard={rsa}, eccContainerExistsOnCard={ecc})");

                var pfxAlgorithm = isPfxKeyRsa ? $"{pfx?.Algorithm} {pfx?.KeyLength}" : pfx.Algorithm ?? "";

                throw new ApplicationException($"Karta {cardInfo?.SerialNumber} nepodporuje import klíče {pfxAlgorithm}.{Environment.NewLine}Zvolený klíč nelze do karty importovat.");
            }

            // Reached only when a fitting container exists, and fails if none of them is flagged
            // Empty, reporting that the containers for this key are occupied.
            if (!containerAvailable.Any(c => c.Flags.HasFlag(KeyContainerFlags.Empty)))
            {
                this.Logger.Debug($"{nameof(this.EnsureCanImportPfx)}: pro klíč není na kartě volné místo (pfx.Algorithm={pfx.Algorithm}, pfx.KeyLength={pfx.KeyLength}, containerAvailable={containerAvailable}, isPfxKeyRsa={isPfxKeyRsa}, isPfxKeyEcc={isPfxKeyEcc}, rsaContainerExistsOnCard={rsa}, eccContainerExistsOnCard={ecc})");

                var pfxAlgorithm = isPfxKeyRsa ? $"{pfx.Algorithm} {pfx.KeyLength}" : pfx.Algorithm ?? "";

                throw new ApplicationException($"Zvolený klíč nelze do karty {cardInfo?.SerialNumber} importovat; všechny kontejnery pro klíče {pfxAlgorithm} jsou obsazeny.{Environment.NewLine}Zvažte možnost smazání nepotřebného klíče pro obecné použití z čipu karty, tím lze získat potřebný prostor pro import nového klíče.");
            }
        }

        /// <summary>
        /// A container qualifies only if it supports both generation and import and has the same
        /// key family as the imported key. Whether it is free is checked by the caller.
        /// </summary>
        private bool IsContainerAvailableForKeyImport(CardInfo cardInfo, KeyContainerInfo c, bool isPfxKeyRsa, uint importedKeyLength)
        {
            bool isContainerAvailableForKeyPairGeneration = c.Flags.HasFlag(KeyContainerFlags.Key_Generation_Supported) &&
                c.Flags.HasFlag(KeyContainerFlags.Key_Import_Supported);

            bool cAlgRsa = string.Equals(c.Algorithm, RsaAlgorithmName, StringComparison.OrdinalIgnoreCase);
            bool cAlgEcc = string.Equals(c.Algorithm, EccAlgorithmName, StringComparison.OrdinalIgnoreCase);

            // RSA keys need an RSA container and ECC keys an ECC container.
            if (isContainerAvailableForKeyPairGeneration && (isPfxKeyRsa && cAlgRsa || !isPfxKeyRsa && cAlgEcc))
            {
                // A container whose length can be specified takes any key up to its Length, while
                // any other container needs an exact match. For example, a 2048-bit key fits a
                // 4096 container flagged Key_Generation_Specify_Length but not a 4096 container
                // without that flag.
                return c.Flags.HasFlag(KeyContainerFlags.Key_Generation_Specify_Length) &&
                    c.Length >= importedKeyLength ||
                    !c.Flags.HasFlag(KeyContainerFlags.Key_Generation_Specify_Length) &&
                    c.Length == importedKeyLength;
            }

            return false;
        }
    }
}
