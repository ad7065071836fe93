/*
 * Builds high-priority reset-card issues for cards in readers holding a V2 ePassport-folder card,
 * by checking each card's PIN objects against a fixed table of state combinations. GetIssueResolve
 * takes the readers from the main window context, collects the cards of qualifying readers, and
 * runs AnalyzeCard on each. AnalyzeCard tests every PinMap entry through IsPinMapItemMatch and
 * IsPinStateMatch, which ask the pin actions service for each PIN object. Each matching entry
 * yields one issue whose message holds action tokens, and ExpandCommandParameters swaps the
 * tokens' placeholders for navigation ids and the card's serial number before the issue is handed
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Shell;
using Welmeno.CardManager;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;
using FeatureToggle;

namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Analizza la presenza di Pin Object bloccati e genera soluzioni presentabili
    /// all'utente tramite lista quick fixes.
    /// </summary>
    public class EopV2PinIssueResolveTask : IIssueResolveTask
    {
        private const bool DebugOutput = false;
        private const string NavigatePinCommandName = "NavigatePinCommand";
        private const string NavigateCardCommandName = "NavigateCardCommand";
        private const string ChangePinObjectCommandName = "ChangePinObjectCommand";
        private const string UnblockPinObjectCommandName = "UnblockPinObjectCommand";

        // Action and tags
        private static readonly string PinNavigationAction = $"{{action command=\"{NavigatePinCommandName}\" text=\"PIN\" parameter=\"#PIN#\"}}";
        /// <summary>
        /// Each action token is a literal {action command=... text=... parameter=...} string, since
        /// the doubled braces in the interpolation give single braces. The parameter is a
        /// placeholder meant to be swapped for a PIN object's navigation id during
        /// ExpandCommandParameters.
        /// </summary>
        private static readonly string PukNavigationAction = $"{{action command=\"{NavigatePinCommandName}\" text=\"PUK\" parameter=\"#PUK#\"}}";
        private static readonly string IokNavigationAction = $"{{action command=\"{NavigatePinCommandName}\" text=\"IOK\" parameter=\"#IOK#\"}}";
        private static readonly string DokNavigationAction = $"{{action command=\"{NavigatePinCommandName}\" text=\"DOK\" parameter=\"#DOK#\"}}";
        private static readonly string QPinNavigationAction = $"{{action command=\"{NavigatePinCommandName}\" text=\"QPIN\" parameter=\"#QPIN#\"}}";
        /// <summary>
        /// The button text of the unblock and initialize actions is read from resources and
        /// formatted once, at type initialization, so it stays fixed for the life of the process.
        /// </summary>
        private static readonly string UnblockIokAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_UnblockOneByOne, "IOK", "DOK")}\" parameter=\"#IOK#\"}}";
        private static readonly string UnblockPinAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_UnblockPinObject, "PIN")}\" parameter=\"#PIN#\"}}";
        private static readonly string UnblockQPinAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_UnblockPinObject, "QPIN")}\" parameter=\"#QPIN#\"}}";
        private static readonly string ChangePukAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_InitializePinObject, "PUK")}\" parameter=\"#PUK#\"}}";
        private static readonly string ChangePinAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_InitializePinObject, "PIN")}\" parameter=\"#PIN#\"}}";
        private static readonly string ChangeQPinAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV2PinIssueResolveTask_ActionText_InitializePinObject, "QPIN")}\" parameter=\"#QPIN#\"}}";
        /// <summary>
        /// Carries two placeholders: #CardNumber# as visible text, later replaced by the card's
        /// serial number, and #CardId# as parameter, later replaced by the card's navigation id.
        /// </summary>
        private static readonly string CardNavigationAction = $"{{action command=\"{NavigateCardCommandName}\" text=\"#CardNumber#\" parameter=\"#CardId#\"}}";
        private const string CardNumberPlaceholder = "#CardNumber#";
        private const string CardIdPlaceholder = "#CardId#";

        /// <summary>
        /// Supplies the card readers whose cards are analyzed.
        /// </summary>
        private readonly IMainWindowContext mainWindowContext;
        /// <summary>
        /// Looks up a card's PIN object by type, both for state checks and for placeholder
        /// expansion.
        /// </summary>
        private readonly IPinActionsService pinActionsService;
        /// <summary>
        /// Produces the navigation ids written into the action tokens.
        /// </summary>
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;

        /// <summary>
        /// Table of PIN-state combinations, each with a preformatted message. An entry matches when
        /// every state it sets, other than Undefined, holds on the card. It must stay declared
        /// below the action strings: static initializers run in textual order, so if placed above
        /// them the tokens would still be null and string.Format would insert empty text in their
        /// place. The Id values are labels only and nothing in this class reads them.
        /// </summary>
        private static readonly List<PinMapItem> PinMap = new()
        {
            new() { Id = 1, DOKState = PinState.Uninitialized, IOKState = PinState.Uninitialized, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_01, CardNavigationAction, IokNavigationAction, DokNavigationAction) },
            new() { Id = 2, DOKState = PinState.Valid, IOKState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_02, IokNavigationAction, CardNavigationAction, UnblockIokAction) },
            new() { Id = 3, DOKState = PinState.Blocked, IOKState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_03, DokNavigationAction, IokNavigationAction, CardNavigationAction) },
            new() { Id = 4, DOKState = PinState.Blocked, IOKState = PinState.Valid, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_04, DokNavigationAction, CardNavigationAction) },
            new() { Id = 5, IOKState = PinState.Valid, PUKState = PinState.Uninitialized, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_05, PukNavigationAction, CardNavigationAction, ChangePukAction, IokNavigationAction) },
            new() { Id = 6, IOKState = PinState.Valid, PUKState = PinState.Blocked, PINState = PinState.Uninitialized, QPINState = PinState.Uninitialized, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_06, PukNavigationAction, CardNavigationAction) },
            new() { Id = 7, PUKState = PinState.Valid, PINState = PinState.Uninitialized, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_07, PinNavigationAction, CardNavigationAction, ChangePinAction, PukNavigationAction) },
            new() { Id = 8, PUKState = PinState.Valid, QPINState = PinState.Uninitialized, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_08, QPinNavigationAction, CardNavigationAction, ChangeQPinAction, PukNavigationAction) },
            new() { Id = 9, PUKState = PinState.Valid, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_09, PinNavigationAction, CardNavigationAction, UnblockPinAction, PukNavigationAction) },
            new() { Id = 10,PUKState = PinState.Valid, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_10, QPinNavigationAction, CardNavigationAction, UnblockQPinAction, PukNavigationAction) },
            new() { Id = 12,PUKState = PinState.Blocked, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_12, PinNavigationAction, CardNavigationAction, PukNavigationAction) },
            new() { Id = 13,PUKState = PinState.Blocked, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_13, QPinNavigationAction, CardNavigationAction, PukNavigationAction) },
            new() { Id = 14, IOKState = PinState.Valid, PUKState = PinState.Uninitialized, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_14, QPinNavigationAction, CardNavigationAction, PukNavigationAction, ChangePukAction, IokNavigationAction) },
            new() { Id = 15, IOKState = PinState.Valid, PUKState = PinState.Uninitialized, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_15, PinNavigationAction, CardNavigationAction, PukNavigationAction, ChangePukAction, IokNavigationAction) },
            new() { Id = 16, IOKState = PinState.Uninitialized, PUKState = PinState.Uninitialized, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_16, QPinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction, DokNavigationAction) },
            new() { Id = 17, IOKState = PinState.Uninitialized, PUKState = PinState.Uninitialized, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_17, PinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction, DokNavigationAction) },
            new() { Id = 18, DOKState = PinState.Valid, IOKState = PinState.Blocked, PUKState = PinState.Uninitialized, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_18, QPinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction, DokNavigationAction, UnblockIokAction) },
            new() { Id = 19, DOKState = PinState.Valid, IOKState = PinState.Blocked, PUKState = PinState.Uninitialized, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_19, PinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction, DokNavigationAction, UnblockIokAction) },
            new() { Id = 20, DOKState = PinState.Blocked, IOKState = PinState.Blocked, PUKState = PinState.Uninitialized, QPINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_20, QPinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction) },
            new() { Id = 21, DOKState = PinState.Blocked, IOKState = PinState.Blocked, PUKState = PinState.Uninitialized, PINState = PinState.Blocked, Message = string.Format(StringResources.EopV2PinIssueResolveTask_PinMap_21, PinNavigationAction, CardNavigationAction, PukNavigationAction, IokNavigationAction) }
        };

        public EopV2PinIssueResolveTask(IMainWindowContext mainWindowContext, IPinActionsService pinActionsService, INavigationIdGeneratorService navigationIdGeneratorService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));

            this.mainWindowContext = mainWindowContext;
            this.pinActionsService = pinActionsService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
        }

        /// <summary>
        /// An iterator, so nothing runs until the caller enumerates, and PIN state is read at that
        /// moment. Cards are resolved once up front, then each card's matching issues are expanded
        /// and yielded one at a time.
        /// </summary>
        public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken)
        {
            // Null-conditional access turns a missing reader collection into null, which
            // GetSupportedCards maps to an empty sequence, so no issues are produced.
            var cardReaders = mainWindowContext?.CardReaders?.ToList();

            // ToList fixes the set of cards to analyze before the first issue is yielded.
            var cards = GetSupportedCards(cardReaders).ToList();

            // Analizza tutte le carte
            foreach (var card in cards)
            {
                var issueResolveInfoCollection = AnalyzeCard(card);

                foreach (var issueResolveInfo in issueResolveInfoCollection)
                {
                    // Expansion depends on this card, so it must happen per issue; because strings
                    // are immutable, rewriting this issue's Message leaves the shared PinMap text
                    // untouched for the next card.
                    ExpandCommandParameters(issueResolveInfo, card);
                    yield return issueResolveInfo;
                }
            }
        }

        /// <summary>
        /// The five PIN placeholders are replaced first, then #CardNumber# and #CardId#. A PIN
        /// placeholder whose object the card does not report stays in the text unchanged.
        /// </summary>
        private void ExpandCommandParameters(IssueResolveInfo resolveInfo, CardInfo cardInfo)
        {
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.UserPin);
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.Puk);
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.Iok);
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.Dok);
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.Qpin);
            ExpandPlaceholder(resolveInfo, CardNumberPlaceholder, cardInfo.SerialNumber);
            ExpandPlaceholder(resolveInfo, CardIdPlaceholder, navigationIdGeneratorService.GetCardInfoId(cardInfo));
        }

        /// <summary>
        /// Fetches the card's PIN object of the given type and returns early when there is none.
        /// Otherwise it gets an id built from both the PIN object and the card and substitutes it
        /// for the placeholder.
        /// </summary>
        private void ExpandCommandParameter(IssueResolveInfo resolveInfo, CardInfo cardInfo, PinType pinType)
        {
            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            if (pinInfo == null)
                return;
            var pinId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
            // The placeholder is built from the enum name, which for each PIN type is the card's
            // own upper-case name, so PinType.Iok gives "#IOK#". Replace is ordinal and
            // case-sensitive, so only text spelled exactly this way is replaced.
            var placeholder = $"#{pinType}#";
            ExpandPlaceholder(resolveInfo, placeholder, pinId);
        }

        private void ExpandPlaceholder(IssueResolveInfo resolveInfo, string placeholder, string value)
        {
            // Replace returns a new string and replaces every occurrence, so a message naming the
            // same placeholder twice, as entry 5 does with #PUK# in both PukNavigationAction and
            // ChangePukAction, gets the id in both places. A null value removes the placeholder.
            // Message must not be null.
            resolveInfo.Message = resolveInfo.Message.Replace(placeholder, value);
        }

        /// <summary>
        /// A reader qualifies when it reports a card present and supported and lists at least one
        /// card of family EpassportFolder and type V2. Every card of a qualifying reader is then
        /// returned, not only those that met the family and type test. Null input gives an empty
        /// sequence.
        /// </summary>
        private IEnumerable<CardInfo> GetSupportedCards(IList<ReaderInfoViewModel> cardReaders)
        {
            if (cardReaders == null)
            {
                return Enumerable.Empty<CardInfo>();
            }

            return cardReaders
            .Where(cr => cr.ReaderInfo.IsCardPresent &&
                         cr.ReaderInfo.IsCardSupported &&
                         cr.Cards != null &&
                         cr.Cards.Any(c => c.CardInfo.Family == CardFamily.EpassportFolder &&
                                           c.CardInfo.Type == CardType.V2))
                        .SelectMany(cr => cr.Cards?.Select(c => c.CardInfo));
        }

        /// <summary>
        /// Walks PinMap in table order and yields one High priority ResetCard issue per matching
        /// entry, so a card can produce several issues. Example: a card whose PUK is valid and
        /// whose PIN and QPIN are both blocked matches both entry 9 and entry 10, giving two
        /// issues.
        /// </summary>
        private IEnumerable<IssueResolveInfo> AnalyzeCard(CardInfo cardInfo)
        {
            foreach (var pinMapItem in PinMap)
            {
                if (IsPinMapItemMatch(pinMapItem, cardInfo))
                {
                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.High,
                        Type = IssueResolveType.ResetCard,
                        Message = pinMapItem.Message
                    };
                }
            }
        }

        /// <summary>
        /// Combines the five PIN types as a logical AND, in the fixed order DOK, IOK, PUK, PIN,
        /// QPIN. The flag starts true and can only be cleared. Example: entry 4 (DOK Blocked, IOK
        /// Valid) against a card with a valid DOK clears the flag at the DOK check, and the IOK
        /// check then returns without querying the service.
        /// </summary>
        private bool IsPinMapItemMatch(PinMapItem pinMapItem, CardInfo cardInfo)
        {
            bool match = true;

            IsPinStateMatch(ref match, PinType.Dok, cardInfo, pinMapItem.DOKState);
            IsPinStateMatch(ref match, PinType.Iok, cardInfo, pinMapItem.IOKState);
            IsPinStateMatch(ref match, PinType.Puk, cardInfo, pinMapItem.PUKState);
            IsPinStateMatch(ref match, PinType.UserPin, cardInfo, pinMapItem.PINState);
            IsPinStateMatch(ref match, PinType.Qpin, cardInfo, pinMapItem.QPINState);

            return match;
        }

        /// <summary>
        /// Updates the shared flag through ref so the five checks in IsPinMapItemMatch accumulate a
        /// single result.
        /// </summary>
        private void IsPinStateMatch(ref bool match, PinType pinType, CardInfo cardInfo, PinState pinState)
        {
            // Undefined means the entry sets no condition for this PIN type, so the flag is left
            // as it is and the service is not called.
            if (pinState == PinState.Undefined)
            {
                return;
            }

            // An earlier PIN type already failed, so the lookup is skipped and the flag stays
            // false.
            if (!match)
            {
                return;
            }

            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);

            // When the service returns no info for this PIN type, match is set to false, so a
            // condition on a PIN object the card does not report is not met.
            if (pinInfo == null)
            {
                match = false;
                return;
            }

            if (pinInfo != null)
            {
                switch (pinState)
                {
                    // Uninitialized holds when the card reports the PIN object as not initialized;
                    // Blocked and Valid rely on the card's own checks for that object.
                    case PinState.Uninitialized:
                        match = match && !cardInfo.GetIsPinInitialized(pinInfo);
                        break;
                    case PinState.Blocked:
                        match = match && cardInfo.GetIsPinBlocked(pinInfo);
                        break;
                    case PinState.Valid:
                        match = match && cardInfo.GetIsPinValid(pinInfo);
                        break;
                    // Any other state leaves the flag unchanged, so it adds no condition.
                    default:
                        return;
                }
            }
        }
    }
}
