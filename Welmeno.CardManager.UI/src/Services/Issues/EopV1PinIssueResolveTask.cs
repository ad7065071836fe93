using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Reports PIN/PUK state problems for EOP cards of type TCOSV2 or TCOSV2VID by matching them
    /// against the states listed in PinMap.
    /// </summary>
    public class EopV1PinIssueResolveTask : IIssueResolveTask
    {
        #region Private static members

        /// <summary>
        /// Action strings hold placeholders such as #PIN# and #CardId#, which are replaced per card
        /// before the message is yielded.
        /// </summary>
        private static readonly string PinNavigationAction = "{action command=\"NavigatePinCommand\" text=\"PIN\" parameter=\"#PIN#\"}";
        private static readonly string PukNavigationAction = "{action command=\"NavigatePinCommand\" text=\"PUK\" parameter=\"#PUK#\"}";
        /// <summary>
        /// Built during static initialization, so it must appear before PinMap, whose messages use
        /// it; the string comes from the resource language current at that time.
        /// </summary>
        private static readonly string UnblockPinAction = $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"{string.Format(StringResources.EopV1PinIssueResolveTask_ActionText_UnblockPinObject, "PIN")}\" parameter=\"#PIN#\"}}";
        private static readonly string CardNavigationAction = "{action command=\"NavigateCardCommand\" text=\"#CardNumber#\" parameter=\"#CardId#\"}";

        /// <summary>
        /// Each entry lists required states, and states left unset are compared as their default
        /// value. One card can match several entries and get several messages.
        /// </summary>
        private static readonly List<PinMapItem> PinMap = new List<PinMapItem>()
        {
            new PinMapItem()
            {
                Id = 1,
                PUKState = PinState.Uninitialized,
                PINState = PinState.Uninitialized,
                Message = string.Format(
                    StringResources.EopV1PinIssueResolveTask_PinMap_01,
                    CardNavigationAction,
                    PinNavigationAction,
                    PukNavigationAction)
            },
            new PinMapItem()
            {
                Id = 2,
                PUKState = PinState.Valid,
                PINState = PinState.Blocked,
                Message = string.Format(
                    StringResources.EopV1PinIssueResolveTask_PinMap_02,
                    PinNavigationAction,
                    CardNavigationAction,
                    UnblockPinAction)
            },
            new PinMapItem()
            {
                Id = 3,
                PUKState = PinState.Blocked,
                PINState = PinState.Blocked,
                Message = string.Format(
                    StringResources.EopV1PinIssueResolveTask_PinMap_03,
                    PinNavigationAction,
                    CardNavigationAction,
                    PukNavigationAction)
            },
        };

        #endregion

        #region Constants

        /// <summary>
        /// When this is true, IsPinMapItemMatch always returns true and every PinMap entry is
        /// reported for every supported card.
        /// </summary>
        private const bool DebugOutput = false;
        private const string NavigatePinCommandName = "NavigatePinCommand";
        private const string NavigateCardCommandName = "NavigateCardCommand";
        private const string UnblockPinObjectCommandName = "UnblockPinObjectCommand";
        private const string CardNumberPlaceholder = "#CardNumber#";
        private const string CardIdPlaceholder = "#CardId#";

        #endregion

        #region Fields

        private IMainWindowContext mainWindowContext;
        private IPinActionsService pinActionsService;
        private INavigationIdGeneratorService navigationIdGeneratorService;

        #endregion

        #region IIssueResolveTask

        public EopV1PinIssueResolveTask(
            IMainWindowContext mainWindowContext,
            IPinActionsService pinActionsService,
            INavigationIdGeneratorService navigationIdGeneratorService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));

            this.mainWindowContext = mainWindowContext;
            this.pinActionsService = pinActionsService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
        }

        /// <inheritdoc />
        public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken)
        {
            var cardReaders = mainWindowContext?.CardReaders?.ToList();
            foreach (var card in GetSupportedCards(cardReaders).ToList())
            {
                foreach (var issueResolveInfo in AnalyzeCard(card))
                {
                    // Messages are shared static PinMap text; the replacement applies only to the
                    // new IssueResolveInfo's copy, never to PinMap.
                    ExpandCommandParameters(issueResolveInfo, card);
                    yield return issueResolveInfo;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Expands parameter placeholders in the message text.
        /// </summary>
        private void ExpandCommandParameters(IssueResolveInfo resolveInfo, CardInfo cardInfo)
        {
            // Replaces PIN before PUK; the two placeholders are different, so the order does not
            // change the result.
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.PIN);
            ExpandCommandParameter(resolveInfo, cardInfo, PinType.PUK);

            ExpandPlaceholder(resolveInfo, CardNumberPlaceholder, cardInfo.SerialNumber);
            ExpandPlaceholder(resolveInfo, CardIdPlaceholder, navigationIdGeneratorService.GetCardInfoId(cardInfo));
        }

        /// <summary>
        /// Expands commands parameter by short item name enclosed between two hashtag '#'.
        /// </summary>
        private void ExpandCommandParameter(IssueResolveInfo resolveInfo, CardInfo cardInfo, PinType pinType)
        {
            // resolve PIN object navigation
            var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            // The PIN object may be null when the card lacks that type; the result is whatever the
            // id generator returns for null.
            var pinNavigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);

            // it's very primitive but enough!
            var quotedItemName = $"#{pinType}#";
            ExpandPlaceholder(resolveInfo, quotedItemName, pinNavigationId);
        }

        private void ExpandPlaceholder(IssueResolveInfo resolveInfo, string placeholder, string value)
        {
            resolveInfo.Message = resolveInfo.Message.Replace(placeholder, value);
        }

        private IEnumerable<CardInfo> GetSupportedCards(IList<ReaderInfoViewModel> cardReaders)
        {
            if (cardReaders == null)
            {
                return Enumerable.Empty<CardInfo>();
            }

            // The filter admits a reader if any of its cards is an EOP TCOSV2 card, but then
            // yields all of that reader's cards, including other families.
            return cardReaders
                .Where(cr =>
                    cr.ReaderInfo.IsCardPresent &&
                    cr.ReaderInfo.IsCardSupported &&
                    cr.Cards != null && cr.Cards.Any(c => c.CardInfo.Family == CardFamily.EOP && (c.CardInfo.Type == CardType.TCOSV2 || c.CardInfo.Type == CardType.TCOSV2VID)))
                .SelectMany(cr => cr.Cards?.Select(c => c.CardInfo));
        }

        /// <summary>
        /// Analyzes PIN objects of the card.
        /// </summary>
        private IEnumerable<IssueResolveInfo> AnalyzeCard(CardInfo cardInfo)
        {
            // Matches PIN variant described in the PinMap.
            foreach (var pinMapItem in PinMap)
            {
                if (IsPinMapItemMatch(pinMapItem, cardInfo))
                {
                    yield return new IssueResolveInfo()
                    {
                        Priority = IssueResolvePriority.Error,
                        Type = IssueResolveType.PinStatus,
                        Message = pinMapItem.Message
                    };
                }
            }
        }

		#endregion

		#region Private methods

		/// <summary>
		/// Checks if provided card's PIN objects matches provided map's item state.
		/// </summary>
		/// <param name="pinMapItem">PIN map item describing PIN variant.</param>
		/// <param name="cardInfo">Card containing PINs with states to take against them.</param>
		/// <returns>True if provided card's PIN objects matches provided map's item state.</returns>
		private bool IsPinMapItemMatch(PinMapItem pinMapItem, CardInfo cardInfo)
		{
			// Starts as true and is narrowed by each check, so a PinState.Ignore on every type
			// counts as a match.
			var match = true;
			IsPinStateMatch(ref match, PinType.DOK, cardInfo, pinMapItem.DOKState);
			IsPinStateMatch(ref match, PinType.IOK, cardInfo, pinMapItem.IOKState);
			IsPinStateMatch(ref match, PinType.PUK, cardInfo, pinMapItem.PUKState);
			IsPinStateMatch(ref match, PinType.PIN, cardInfo, pinMapItem.PINState);
			IsPinStateMatch(ref match, PinType.QPIN, cardInfo, pinMapItem.QPINState);
			// When set, the DebugOutput constant forces a match no matter what the checks found.
			return match || DebugOutput;
		}

		/// <summary>
		/// Checks if provided PIN object matches specified state.
		/// </summary>
		/// <param name="match">Boolean value is combined with the result by the AND operator(&&) after each check.</param>
		/// <param name="pinType">Type of PIN object to check.</param>
		/// <param name="cardInfo">Card containing PINs with states to take against them.</param>
		/// <param name="pinState">Expected PIN object state.</param>
		private void IsPinStateMatch(ref bool match, PinType pinType, CardInfo cardInfo, PinState pinState)
		{
			// don't care and don't check
			if (pinState == PinState.Ignore)
			{
				return;
			}

			// skip other checks
			if (match == false)
			{
				// Once a check fails, later types are not queried.
				return;
			}

			// A missing PIN object meets only the NonExist state.
			PinInfo pinObject = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			if (pinObject != null)
			{
				switch (pinState)
				{
					// pin doesn't exist
					case PinState.NonExist:
						// NonExist never fails here, even though the object does exist.
						break;

					// pin isn't initialized
					case PinState.Uninitialized:
						match &= !cardInfo.GetIsPinInitialized(pinObject);
						break;

					// pin is blocked
					case PinState.Blocked:
						match &= cardInfo.GetIsPinBlocked(pinObject);
						break;

					// pin is valid
					case PinState.Valid:
						match &= cardInfo.GetIsPinValid(pinObject);
						break;
				}
			}
			else
			{
				match = pinState == PinState.NonExist;
			}
		}
		#endregion
	}
}
