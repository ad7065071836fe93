/*
 * Builds and refreshes the UI's tree of smart card readers, cards, pins, keys and certificates.
 * Reader names come from the reader service, and each name becomes a reader view model through
 * ReadReaderInfo, which turns any failure into an error entry instead of throwing. ReadCardInfo
 * then fills one reader's Cards: the card is read under a retry policy and mapped into pin, key,
 * certificate and CA certificate view models that link back to their reader and card, with feature
 * flags deciding which pins and CA certificates are hidden. After a read or a RefreshProperties
 * call, certificate validity is recomputed through chain verification, one certificate per
 * Parallel.ForEach item. GetIsCardPresentAsync rescans every reader to look for a card serial
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Features;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.ViewModels;
using Polly.Retry;

namespace Welmeno.CardManager.Services;

/// <summary>
/// Seven injected services are required and never reassigned. The only fields that change are
/// Logger and the retry policy, which is built once in the constructor, so an instance keeps no
/// per-reader state between calls.
/// </summary>
[LoggingAspect]
public class CardReaderService : ICardReaderService
{
        #region Fields

        private readonly IReaderService readerService;
        private readonly ICardServiceProvider cardServiceProvider;
        private readonly IObjectMappingService objectMappingService;
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;
        private readonly IRetryPolicyProvider retryPolicyProvider;
        private readonly ICertificateChainVerificationService certificateChainVerificationService;
        private readonly IFeatureService featureService;

        /// <summary>
        /// Built once by Initialize from the provider's default policy, typed for CardInfo results
        /// and WinscardException. It wraps only the card-info read, not reader enumeration or
        /// certificate checks.
        /// </summary>
        private RetryPolicy<CardInfo> readCardRetryPolicy;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Set to NullLogger in the constructor, so logging calls never hit a null reference before
        /// a container assigns a real logger.
        /// </summary>
        public ILogger Logger { get; set; }

        #endregion Properties

        #region Constructors

        public CardReaderService(
            IReaderService readerService,
            ICardServiceProvider cardServiceProvider,
            IObjectMappingService objectMappingService,
            INavigationIdGeneratorService navigationIdGeneratorService,
            IRetryPolicyProvider retryPolicyProvider,
            ICertificateChainVerificationService certificateChainVerificationService,
            IFeatureService featureService)
        {
            // Every dependency is checked up front, so a missing registration fails at
            // construction rather than on first use.
            Guard.ThrowIfNull(readerService, nameof(readerService));
            Guard.ThrowIfNull(cardServiceProvider, nameof(cardServiceProvider));
            Guard.ThrowIfNull(objectMappingService, nameof(objectMappingService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
            Guard.ThrowIfNull(retryPolicyProvider, nameof(retryPolicyProvider));
            Guard.ThrowIfNull(certificateChainVerificationService, nameof(certificateChainVerificationService));
            Guard.ThrowIfNull(featureService, nameof(featureService));

            this.readerService = readerService;
            this.cardServiceProvider = cardServiceProvider;
            this.objectMappingService = objectMappingService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.retryPolicyProvider = retryPolicyProvider;
            this.certificateChainVerificationService = certificateChainVerificationService;
            this.featureService = featureService;

            Logger = NullLogger.Instance;

            // This must stay after the field assignments, because Initialize reads
            // retryPolicyProvider.
            Initialize();
        }

        #endregion Constructors

        #region Initialization

        private void Initialize()
        {
            readCardRetryPolicy = retryPolicyProvider
                .GetDefaultRetryPolicy<CardInfo, WinscardException>();
        }

        #endregion Initialization

        #region Legacy Methods

        /// <summary>
        /// No card is read here. Callers fill each reader's cards later with
        /// ReadCardInfo(ReaderInfoViewModel, CancellationToken).
        /// </summary>
        public async Task<IEnumerable<ReaderInfoViewModel>> GetReaderOnlyInfo(CancellationToken cancellationToken)
        {
                var result = await DoGetCardReaderInfos(cancellationToken).ConfigureAwait(false);

                return result;
        }

        /// <summary>
        /// Fills reader.Cards and recomputes certificate validity on a thread-pool task. Any
        /// failure inside, including an OperationCanceledException, is logged and stored in
        /// ReadCardException with Cards set to null. The awaited task is cancelled only if the
        /// token is cancelled before the task starts.
        /// </summary>
        public async Task ReadCardInfo(ReaderInfoViewModel reader, CancellationToken cancellationToken)
        {
            Guard.ThrowIfNull(reader, nameof(reader));

            await Task.Run(() =>
            {
                try
                {
                    Logger.Info($"Čtení informací o kartě ve čtečce {reader?.Name}");

                    var readerInfo = reader.ReaderInfo;
                    // The exception left by an earlier failed read is cleared only once the new
                    // cards are in place.
                    reader.Cards = ReadCardInfo(readerInfo, reader, cancellationToken);
                    reader.ReadCardException = null;

                    // run in parallel
                    var certificates = SelectAllCardCertificates(reader);
                    // This has to come after the Cards assignment, because both selectors walk
                    // reader.Cards; run earlier, they would check the previous set.
                    ResolveCertificatesValidity(certificates);

                    var caCertificates = SelectAllCardCaCertificates(reader);
                    ResolveCaCertificatesValidity(caCertificates);

                    Logger.Info($"Čtení informací o kartě ve čtečce {reader?.Name} v pořádku dokončeno");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Chyba při čtení karty ve čtečce {reader?.Name}: {ex.Message}", ex);

                    if (reader != null)
                    {
                        reader.Cards = null;
                        reader.ReadCardException = ex;
                    }
                }
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Re-maps an existing card view model and its children from the CardInfo and ReaderInfo
        /// they already hold, without reading the card again. It then re-derives navigation ids,
        /// images and validity. Unlike the read path, it keeps the existing child models and
        /// creates a certificate model only when a key has a certificate but no model for it.
        /// </summary>
        public void RefreshProperties(CardInfoViewModel card)
        {
            var cardInfo = card.CardInfo;
            var readerInfo = card.ReaderInfo;
            var reader = card.Reader;

            // Refresh is based on fields that are found in ReaderInfoViewModel
            // This might change in the future so be carefull

            objectMappingService.Map(cardInfo, card);

            foreach (var ca in card.CaCertificates)
            {
                var caCertInfo = ca.CaCertificateInfo;

                // Sources are mapped from reader, to card, to the item's own info, so for any
                // member the sources share, the most specific value is the one left.
                objectMappingService.Map(readerInfo, ca);
                objectMappingService.Map(cardInfo, ca);
                objectMappingService.Map(caCertInfo, ca);
                ca.NavigationId = navigationIdGeneratorService.GetCaCertificateId(caCertInfo, cardInfo);

                ca.RefreshImage();
            }

            foreach (var pin in card.Pins)
            {
                var pinInfo = pin.PinInfo;

                objectMappingService.Map(readerInfo, pin);
                objectMappingService.Map(cardInfo, pin);
                objectMappingService.Map(pinInfo, pin);
                pin.NavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);

                pin.RefreshImage();
            }

            foreach (var key in card.Keys)
            {
                var keyInfo = key.KeyInfo;

                objectMappingService.Map(readerInfo, key);
                objectMappingService.Map(cardInfo, key);
                objectMappingService.Map(keyInfo, key);

                // A key with no certificate gets an empty sequence rather than null, so the
                // SelectMany over k.Certificates in SelectAllCardCertificates can still enumerate
                // it.
                if (keyInfo.Certificate == null)
                {
                    key.Certificates = Enumerable.Empty<CertificateInfoViewModel>();
                }
                else
                {
                    var cert = keyInfo.Certificate;
                    // The existing first model is reused so that whatever references it keeps
                    // seeing updates. The shown code only ever gives a key one certificate model.
                    var model = key?.Certificates?.FirstOrDefault();

                    if (model == null)
                    {
                        // A new model starts from readerInfo and gets its Reader, Card and Key
                        // links. The else branch keeps the links and reader data the model already
                        // has.
                        model = objectMappingService.Map<ReaderInfo, CertificateInfoViewModel>(readerInfo);
                        objectMappingService.Map(cardInfo, model);
                        objectMappingService.Map(keyInfo, model);
                        objectMappingService.Map(cert, model);

                        model.Reader = reader;
                        model.Card = card;
                        model.Key = key;

                        key.Certificates = new CertificateInfoViewModel[] { model };
                    }
                    else
                    {
                        objectMappingService.Map(cardInfo, model);
                        objectMappingService.Map(keyInfo, model);
                        objectMappingService.Map(cert, model);
                    }

                    model?.RefreshImage();
                    model.NavigationId = navigationIdGeneratorService.GetCertificateInfoId(cert, keyInfo, cardInfo);
                }

                key.NavigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);

                key.RefreshImage();
            }

            // run in parallel
            var allCerts = SelectAllCardCertificates(reader);
            ResolveCertificatesValidity(allCerts);

            var caCerts = SelectAllCardCaCertificates(reader);
            ResolveCaCertificatesValidity(caCerts);

            // Card and reader images are refreshed last, after every child and validity flag has
            // been updated.
            card.RefreshImage();
            reader.RefreshImage();
        }

        #endregion Legacy Methods

        #region Helper Methods

        /// <summary>
        /// Returns null when the reader or its Cards is null, and the Resolve methods treat null as
        /// nothing to do. The result is lazy and is enumerated by Parallel.ForEach.
        /// </summary>
        private static IEnumerable<CertificateInfoViewModel> SelectAllCardCertificates(ReaderInfoViewModel reader)
        {
            return reader?.Cards?.SelectMany(c => c.Keys)?.SelectMany(k => k.Certificates);
        }

        private static IEnumerable<CaCertificateInfoViewModel> SelectAllCardCaCertificates(ReaderInfoViewModel reader)
        {
            return reader?.Cards?.SelectMany(c => c.CaCertificates);
        }

        #endregion Helper Methods

        #region New Methods

        /// <summary>
        /// ToList forces every ReadReaderInfo call to run inside the thread-pool task rather than
        /// later on the caller's thread. Per-reader errors become error view models, so one failing
        /// reader does not drop the others. The token is checked before listing and is passed on to
        /// the reader service.
        /// </summary>
        private async Task<IEnumerable<ReaderInfoViewModel>> DoGetCardReaderInfos(CancellationToken cancellationToken)
        {
            var result = await Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                var readerNames = readerService.GetReaderNames(cancellationToken).ToArray();
                Logger.Info($"Čtení seznamu čteček (počet: {readerNames?.Length}) úspěšně dokončeno");

                return readerNames.Select(r => ReadReaderInfo(r, cancellationToken)).ToList();
            }, cancellationToken).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Never throws. Any exception, cancellation included, is logged and returned as an error
        /// view model from CreateErrorReaderInfo.
        /// </summary>
        public ReaderInfoViewModel ReadReaderInfo(string readerName, CancellationToken cancellationToken)
        {
            try
            {
                Logger.Info($"Čtení informací o čtečce {readerName}");

                var readerInfo = readerService.GetReaderInfo(readerName, cancellationToken);

                var readerViewModel = objectMappingService.Map<ReaderInfo, ReaderInfoViewModel>(readerInfo);
                readerViewModel.NavigationId = navigationIdGeneratorService.GetReaderInfoId(readerInfo);

                Logger.Info($"Čtení informací o čtečce {readerName} úspěšně dokončeno");
                return readerViewModel;
            }
            catch (Exception exc)
            {
                Logger.Error($"Chyba čtení informací o čtečce {readerName}: {exc.Message}", exc);
                return CreateErrorReaderInfo(readerName, exc);
            }
        }

        /// <summary>
        /// The ReaderInfo built here says no card is present and none is supported, so a later
        /// ReadCardInfo on this reader returns no cards without contacting a card service. The
        /// error travels in ReadCardException, and a navigation id is still derived from the
        /// ReaderInfo.
        /// </summary>
        private ReaderInfoViewModel CreateErrorReaderInfo(string readerName, Exception exc)
        {
            var readerInfo = new ReaderInfo
            {
                Name = readerName,
                IsCardPresent = false,
                IsCardSupported = false
            };

            return new ReaderInfoViewModel
            {
                Name = readerName,
                Cards = null,
                ReadCardException = exc,
                ReaderInfo = readerInfo,
                NavigationId = navigationIdGeneratorService.GetReaderInfoId(readerInfo)
            };
        }

        /// <summary>
        /// Returns a one-element array when a supported card is present, and an empty array, never
        /// null, otherwise. Each child collection is materialized with ToList, so the mapping and
        /// certificate model creation run once, inside the caller's task. Pins and CA certificates
        /// pass through the hide filters, while all keys are kept.
        /// </summary>
        private IEnumerable<CardInfoViewModel> ReadCardInfo(ReaderInfo readerInfo, ReaderInfoViewModel reader, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var card = objectMappingService.Map<ReaderInfo, CardInfoViewModel>(readerInfo);

            if (readerInfo.IsCardPresent && readerInfo.IsCardSupported)
            {
                // Retried by the policy. If it still fails, the exception leaves this method: the
                // public ReadCardInfo overload catches and records it, while GetIsCardPresentAsync
                // lets it propagate.
                var cardInfo = ReadCardInfo(readerInfo, cancellationToken);

                objectMappingService.Map(cardInfo, card);

                var pins = cardInfo.Pins
                    .Where(p => !ShouldHidePin(p))
                    .Select(pinInfo =>
                    {
                        var pin = objectMappingService.Map<ReaderInfo, PinInfoViewModel>(readerInfo);
                        objectMappingService.Map(cardInfo, pin);
                        objectMappingService.Map(pinInfo, pin);

                        pin.Reader = reader;
                        pin.Card = card;
                        pin.NavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);

                        return pin;
                    }).ToList();

                var keys = cardInfo.Keys
                    .Select(keyInfo =>
                    {
                        var key = objectMappingService.Map<ReaderInfo, KeyInfoViewModel>(readerInfo);
                        objectMappingService.Map(cardInfo, key);
                        objectMappingService.Map(keyInfo, key);
                        // Passing the key lets each certificate model link back to the key that
                        // holds it.
                        key.Certificates = ReadCertificateInfo(readerInfo, cardInfo, keyInfo, reader, card, key, cancellationToken);

                        key.Reader = reader;
                        key.Card = card;
                        key.NavigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);

                        return key;
                    }).ToList();

                // CA certificate models get only a Card link, while pins and keys also get a
                // Reader link.
                var caCerts = cardInfo.CaCertificates
                    .Where(c => !ShouldHideCaCertificate(c))
                    .Select(caCertificateInfo =>
                    {
                        var caCert = objectMappingService.Map<ReaderInfo, CaCertificateInfoViewModel>(readerInfo);
                        objectMappingService.Map(cardInfo, caCert);
                        objectMappingService.Map(caCertificateInfo, caCert);
                        caCert.NavigationId = navigationIdGeneratorService.GetCaCertificateId(caCertificateInfo, cardInfo);
                        caCert.Card = card;
                        return caCert;
                    }).ToList();

                card.Reader = reader;
                card.Keys = keys;
                card.Pins = pins;
                card.CaCertificates = caCerts;
                // The card's own navigation id is set after its children, which derive their ids
                // from cardInfo directly rather than from the card model.
                card.NavigationId = navigationIdGeneratorService.GetCardInfoId(cardInfo);

                Logger.Info($"Čtení informací o kartě ve čtečce ({readerInfo?.Name}) úspěšně dokončeno");

                return new[] { card };
            }
            else
            {
                return Array.Empty<CardInfoViewModel>();
            }
        }

        /// <summary>
        /// Returning true drops the pin from the card view. AdminKey pins show only when
        /// AllowAdminKey is enabled. IokSecond pins always show while FilterOutSecondIok is off,
        /// and with it on only system-applet pins show. A PersonalKey pin is hidden when its card
        /// is a TPM card and its Id equals PIN_ID.TRANSPORT. All other types show.
        /// </summary>
        private bool ShouldHidePin(PinInfo pinInfo)
        {
            switch (pinInfo.Type)
            {
                case PinType.AdminKey:
                    if (featureService.IsEnabled<AllowAdminKey>())
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                //  Invalid Pin for desktop card - ignore PIN (Error: #560005 Inconsistent input / pin info)
                case PinType.IokSecond:
                    if(!featureService.IsEnabled<FilterOutSecondIok>())
                    {
                        return false;
                    }

                    return !pinInfo.IsSystemAppletPin;

                case PinType.PersonalKey:
                    if (pinInfo.Card.IsTpmCard() && pinInfo.Id == PIN_ID.TRANSPORT)
                    {
                        Logger.Debug($"IsTpmCard - Bypassing: CardReaderService - Hidding PIN3");
                        return true;
                    }
                    return false;

                default: return false;
            }
        }

        /// <summary>
        /// The certificate itself is not examined: every CA certificate is hidden while
        /// RootCertificatesSupported is off, and every one is shown while it is on.
        /// </summary>
        private bool ShouldHideCaCertificate(CaCertificateInfo certificate)
        {
            if (!featureService.IsEnabled<RootCertificatesSupported>())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each attempt gets a new card service and disposes it before returning, so any retry the
        /// policy makes starts from a fresh service instance.
        /// </summary>
        private CardInfo ReadCardInfo(ReaderInfo readerInfo, CancellationToken cancellationToken)
        {
            return readCardRetryPolicy.Execute(() =>
            {
                using var svc = cardServiceProvider.GetCardService(readerInfo);
                return svc.GetCardInfo(cancellationToken);
            });
        }

        /// <summary>
        /// Returns an empty sequence for a key without a certificate and a one-element array
        /// otherwise, the same shape RefreshProperties keeps.
        /// </summary>
        private IEnumerable<CertificateInfoViewModel> ReadCertificateInfo(ReaderInfo readerInfo, CardInfo cardInfo, KeyInfo keyInfo, ReaderInfoViewModel reader, CardInfoViewModel card, KeyInfoViewModel key, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var certificate = keyInfo?.Certificate;

            if (certificate == null)
            {
                return Enumerable.Empty<CertificateInfoViewModel>();
            }

            // Always create new instance, because cached models fail to refresh when
            // later card information is known.
            var model = objectMappingService.Map<ReaderInfo, CertificateInfoViewModel>(readerInfo);
            objectMappingService.Map(cardInfo, model);
            objectMappingService.Map(keyInfo, model);
            objectMappingService.Map(certificate, model);

            model.Reader = reader;
            model.Card = card;
            model.Key = key;

            model.NavigationId = navigationIdGeneratorService.GetCertificateInfoId(certificate, keyInfo, cardInfo);

            return new CertificateInfoViewModel[] { model };
        }

        /// <summary>
        /// Null means the reader has no cards. Otherwise certificates are checked concurrently, so
        /// each ResolveCertificateValidity call must touch only its own model and services that
        /// tolerate parallel calls.
        /// </summary>
        private void ResolveCertificatesValidity(IEnumerable<CertificateInfoViewModel> certificates)
        {
            if (certificates == null)
            {
                return;
            }

            Parallel.ForEach(certificates, ResolveCertificateValidity);
        }

        private void ResolveCaCertificatesValidity(IEnumerable<CaCertificateInfoViewModel> certificates)
        {
            if (certificates == null)
            {
                return;
            }

            Parallel.ForEach(certificates, ResolveCaCertificateValidity);
        }

        /// <summary>
        /// IsValid and the result are reset first, so a certificate without raw bytes ends up
        /// invalid with no verification result instead of keeping an earlier verdict.
        /// </summary>
        private void ResolveCertificateValidity(CertificateInfoViewModel certificate)
        {
            if (certificate == null)
            {
                return;
            }

            certificate.IsValid = false;
            certificate.CertificateVerificationResult = null;

            var certificateInfo = certificate?.CertificateInfo;
            var rawCertificate = certificateInfo?.RawCertificate;

            if (rawCertificate == null)
            {
                return;
            }

            // Pokud certifikát nemá ISSUED nebo REGISTERED, nemůže být brán jako validní
            bool isValidPki = certificateInfo.IsImportedOnCard && certificateInfo.IsRegisteredInWindows;

            if (!isValidPki)
            {
                certificate.IsValid = false;
            }

            try
            {
                using var crt = new System.Security.Cryptography.X509Certificates.X509Certificate2(rawCertificate);

                // Looked up before verification. When this extension is absent, an unknown
                // revocation status from the chain is tolerated further down.
                var extCrlDistributionPoints = crt.Extensions.FindExtension("2.5.29.31");

                var vres = certificateChainVerificationService.Verify(crt);

                bool certHasCrlDistributionPointsExtension = extCrlDistributionPoints != null;
                bool certificateHasInvalidPathFlag = vres.CertificateHasInvalidPathFlag();
                bool certificateIsRevokedOrOutOfDate = vres.CertificateIsRevoked() || vres.CertificateIsTimeInvalid();
                bool chainIsValid = vres?.IsValid == true;
                // An invalid revocation status is forgiven only for a certificate that has no CRL
                // distribution points extension. A certificate that has the extension still needs
                // a valid chain.
                bool certificateHasInvalidRevocationStatusFlag = !certHasCrlDistributionPointsExtension && vres.CertificateHasInvalidRevocationStatusFlag();

                // Example: a certificate that is imported and registered, whose chain is invalid
                // only through its revocation flag, with no CRL extension, a good path and no
                // revocation or expiry, gives true && (false || true) && true && true, so IsValid
                // is true. The same certificate with a CRL extension gives false.
                certificate.IsValid = isValidPki && (chainIsValid || certificateHasInvalidRevocationStatusFlag) && !certificateHasInvalidPathFlag && !certificateIsRevokedOrOutOfDate;
                certificate.CertificateVerificationResult = vres;
            }
            catch (Exception exc)
            {
                certificate.CertificateVerificationException = exc;
                Logger.Warn($"Chyba při validaci certifikátu: {exc.Message}", exc);
            }
        }

        /// <summary>
        /// Applies the same chain rules as for key certificates, but isValidPki is fixed to true,
        /// so there is no card or Windows requirement. IsValid is nullable here: null means
        /// undetermined, either because there are no raw bytes or because an exception was thrown.
        /// </summary>
        private void ResolveCaCertificateValidity(CaCertificateInfoViewModel certificate)
        {
            if (certificate == null)
            {
                return;
            }

            certificate.IsValid = null;
            certificate.CertificateVerificationResult = null;

            var rawCertificate = certificate?.CaCertificateInfo?.RawCertificate;

            if (rawCertificate == null)
            {
                return;
            }

            bool isValidPki = true;

            try
            {
                using var crt = new System.Security.Cryptography.X509Certificates.X509Certificate2(rawCertificate);

                var extCrlDistributionPoints = crt.Extensions.FindExtension("2.5.29.31");

                var vres = certificateChainVerificationService.Verify(crt);

                bool certHasCrlDistributionPointsExtension = extCrlDistributionPoints != null;
                bool certificateHasInvalidPathFlag = vres.CertificateHasInvalidPathFlag();
                bool certificateIsRevokedOrOutOfDate = vres.CertificateIsRevoked() || vres.CertificateIsTimeInvalid();
                bool chainIsValid = vres?.IsValid == true;
                bool certificateHasInvalidRevocationStatusFlag = !certHasCrlDistributionPointsExtension && vres.CertificateHasInvalidRevocationStatusFlag();

                certificate.IsValid = isValidPki && (chainIsValid || certificateHasInvalidRevocationStatusFlag) && !certificateHasInvalidPathFlag && !certificateIsRevokedOrOutOfDate;
                certificate.CertificateVerificationResult = vres;
            }
            catch (Exception exc)
            {
                certificate.CertificateVerificationException = exc;
                Logger.Warn($"Chyba při validaci certifikátu: {exc.Message}", exc);
            }
        }

        #endregion New Methods

        #region ICardReaderService implementation  

        /// <summary>
        /// Returns false for a null or empty serial without touching any reader. Otherwise it
        /// rescans every reader, reads each card fresh and compares serial numbers
        /// case-insensitively. Readers in an error state report no card present and are skipped
        /// without contacting a card service.
        /// </summary>
        public async Task<bool> GetIsCardPresentAsync(CardInfo cardInfo, CancellationToken cancellationToken)
        {
            var cardSerialNumber = cardInfo?.SerialNumber;

            if (string.IsNullOrEmpty(cardSerialNumber))
            {
                return false;
            }

            var readers = (await this.GetReaderOnlyInfo(cancellationToken).ConfigureAwait(false))?.ToList();

            if (readers == null || readers.Count == 0)
            {
                return false;
            }

            foreach (var reader in readers)
            {
                var readerInfo = reader.ReaderInfo;

                // Uses the private overload, which has no catch, so a card read that still fails
                // after retries throws out of this method.
                var cards = this.ReadCardInfo(readerInfo, reader, cancellationToken)?.ToList();

                if (cards != null && cards.Count != 0)
                {
                    foreach (var c in cards)
                    {
                        // Returns on the first match, so readers later in the list are not read.
                        if (string.Equals(c.SerialNumber, cardSerialNumber, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion ICardReaderService implementation
}
