/*
 * Produces certificate health warnings for the cards in the main window's card readers.
 * GetIssueResolve takes the readers from the window context and GetSupportedCards keeps only cards
 * in readers that report a present and supported card. AnalyzeCard then walks every certificate
 * under the card's key children. For each certificate it yields an error entry for each of four
 * independent problems: present in the system but not on the card, on the card but not registered,
 * near expiry, or an invalid trust path. Each message is a resource format string filled with
 * inline action markup built by GenerateAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services.Issues
{
    public class CertificateIssueResolveTask : IIssueResolveTask
    {
        #region Constants

        /// <summary>
        /// This name and the two below are written verbatim into the command attribute of the
        /// action markup that GenerateAction builds.
        /// </summary>
        private const string NavigateObjectCommandName = "NavigateToObjectCommand";
        private const string ImportFromSystemCommandName = "ImportCertificateFromWindowsCommand";
        private const string RegisterCertificateCommandName = "RegisterCertificateCommand";

        #endregion

        #region Fields

        /// <summary>
        /// These fields are assigned only in the constructor, after the null guards have passed.
        /// </summary>
        private IMainWindowContext mainWindowContext;
        private IPinActionsService pinActionsService;
        private INavigationIdGeneratorService navigationIdGeneratorService;
        private ICertificateTextService certificateTextService;

        #endregion

        #region IIssueResolveTask

        public CertificateIssueResolveTask(
            IMainWindowContext mainWindowContext,
            IPinActionsService pinActionsService,
            INavigationIdGeneratorService navigationIdGeneratorService,
            ICertificateTextService certificateTextService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
            Guard.ThrowIfNull(certificateTextService, nameof(certificateTextService));

            this.mainWindowContext = mainWindowContext;
            this.pinActionsService = pinActionsService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.certificateTextService = certificateTextService;
        }

        /// <inheritdoc />
        public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken)
        {
            // GetIssueResolve is an iterator, so this snapshot is taken on the first MoveNext, not
            // when the method is called. A null context or a null CardReaders yields null here,
            // and GetSupportedCards turns that into an empty sequence.
            var cardReaders = mainWindowContext?.CardReaders?.ToList();
            // The supported cards are materialized before analysis starts, so the reader set is
            // fixed for the whole enumeration.
            foreach (var card in GetSupportedCards(cardReaders).ToList())
            {
                foreach (var issueResolveInfo in AnalyzeCard(card))
                {
                    yield return issueResolveInfo;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The doubled braces give literal braces in the output. For example,
        /// ("RegisterCertificateCommand", "id1", "") gives {action
        /// command="RegisterCertificateCommand" text="&lt;neuvedeno&gt;" parameter="id1"}. A null
        /// or empty text is replaced by that placeholder, and the other values are inserted as they
        /// are.
        /// </summary>
        private string GenerateAction(string commandName, string parameter, string text)
        {
            return $"{{action command=\"{commandName}\" text=\"{(string.IsNullOrEmpty(text) ? "<neuvedeno>" : text)}\" parameter=\"{parameter}\"}}";
        }

        private IEnumerable<CardInfoViewModel> GetSupportedCards(IList<ReaderInfoViewModel> cardReaders)
        {
            if (cardReaders == null)
            {
                return Enumerable.Empty<CardInfoViewModel>();
            }

            // A reader contributes its cards only when it has a card present, the card is
            // supported and Cards is non-null. SelectMany then flattens all cards of the kept
            // readers.
            return cardReaders
                .Where(cr => cr.ReaderInfo.IsCardPresent && cr.ReaderInfo.IsCardSupported && cr.Cards != null)
                .SelectMany(cr => cr.Cards);
        }

        /// <summary>
        /// Analyzes certificates of the card.
        /// </summary>
        private IEnumerable<IssueResolveInfo> AnalyzeCard(CardInfoViewModel cardInfoViewModel)
        {
            // The same card info is reused for every navigation id built for this card's
            // certificates.
            var cardInfo = cardInfoViewModel.CardInfo;

            // Only children that are KeyInfoViewModel are searched. A key can hold several
            // certificates, and all of them are flattened into one sequence.
            var certificates = cardInfoViewModel.Children
                .OfType<KeyInfoViewModel>()
                .SelectMany(k => k.Certificates);

            foreach (var certificateInfoViewModel in certificates)
            {
                var certificate = certificateInfoViewModel.CertificateInfo;
                var keyInfo = certificateInfoViewModel.KeyInfo;

                // The certificate's navigation link is built once and reused by all four messages
                // below. Its text is the subject's common name, or "<neuvedeno>" when that is
                // empty.
                var certNavigationId = navigationIdGeneratorService.GetCertificateInfoId(certificate, keyInfo, cardInfo);
                var certNavigationAction = GenerateAction(NavigateObjectCommandName, certNavigationId, certificateTextService.GetDnCommonName(certificate.Subject));

                // certificate exists in system and doesn't exist on card
                if (certificate.IsPresentInWindows && certificate.IsImportedOnCard == false)
                {
                    // The import action targets the key, not the certificate, so its parameter is
                    // the key's navigation id.
                    var keyNavigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                    var importCertificateAction = GenerateAction(ImportFromSystemCommandName, keyNavigationId, StringResources.CertificateIssueResolveTask_ActionName_ImportCertificate);

                    var cardNavigationId = navigationIdGeneratorService.GetCardInfoId(cardInfo);
                    // The card link is labelled with the card's serial number.
                    var cardNavigationAction = GenerateAction(NavigateObjectCommandName, cardNavigationId, cardInfo.SerialNumber);

                    // The four checks are not exclusive. One certificate can yield several
                    // entries, always in this order: not on card, not registered, near expiry,
                    // untrusted path.
                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.Error,
                        Type = IssueResolveType.CertificateHealth,
                        Message = String.Format(StringResources.CertificateIssueResolveTask_CertificateNotOnCard, certNavigationAction, cardNavigationAction, importCertificateAction),
                    };
                }

                // certificate isn't registered in system and does exist on card
                if (certificate.IsRegisteredInWindows == false && certificate.IsImportedOnCard)
                {
                    // certificate does exist on card
                    var registerCertificateAction = GenerateAction(RegisterCertificateCommandName, certNavigationId, StringResources.CertificateIssueResolveTask_ActionName_RegisterCertificate);

                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.Error,
                        Type = IssueResolveType.CertificateHealth,
                        Message = String.Format(StringResources.CertificateIssueResolveTask_CertificateNotInSystem, certNavigationAction, registerCertificateAction),
                    };
                }

                // certificate is near by expiration
                if (new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate.RawCertificate).IsNearByExpiration(Constants.CertificateDaysBeforeExpire))
                {
                    // The raw bytes are parsed into a new X509Certificate2 on each pass, and the
                    // expiry window comes from Constants.CertificateDaysBeforeExpire.
                    // ExtendedViewVisibleOnly limits this entry and the path entry to the extended
                    // view.
                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.Error,
                        Type = IssueResolveType.CertificateHealth,
                        Message = String.Format(StringResources.CertificateIssueResolveTask_CertificateNearByExpiration, certNavigationAction),
                        ExtendedViewVisibleOnly = true
                    };
                }

                // certificate does exist on card, but path is untrusted
                if (certificateInfoViewModel.CertificateVerificationResult.CertificateHasInvalidPathFlag())
                {
                    // The path check reads the stored verification result of the certificate view
                    // model rather than the raw certificate.
                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.Error,
                        Type = IssueResolveType.CertificateHealth,
                        Message = String.Format(StringResources.CertificateIssueResolveTask_CertificatePathUntrusted, certNavigationAction),
                        ExtendedViewVisibleOnly = true
                    };
                }
            }
        }

        #endregion
    }
}
