/*
 * Turns the PIN state of ProId smart cards into user-facing issue messages. GetIssueResolve
 * collects cards from readers that hold a supported ProId card, and AnalyzeCard tests each card
 * against a rule table built once in the constructor. Every rule whose required states all hold
 * yields a Critical, user-actionable issue carrying that rule's message. The messages embed action
 * markup whose parameter tokens are then replaced, card by card, with navigation ids from
 * INavigationIdGeneratorService. AdminKeyNavigationAction must be set before GetPinMapList runs,
 * because one rule formats it into its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Card.Info;
using System.Threading;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Services.Issues;

/// <summary>
/// One rule of the table: each state property names the state a PIN object must be in for the rule
/// to apply, and Message is the text shown when it does. A state of PinState.None puts no condition
/// on that object. IsPinMapItemMatch checks the PUK, PIN, QPIN and AdminKey states.
/// </summary>
internal class PinMapItem
{
    public int Id { get; set; }
    public PinState DOKState { get; set; }
    public PinState IOKState { get; set; }
    public PinState PUKState { get; set; }
    public PinState PINState { get; set; }
    public PinState QPINState { get; set; }
    public PinState AdminKeyState { get; set; }
    public string Message { get; set; }

    public override string ToString()
        =>
        $"{{Id={Id}," +
        $"DOKState={DOKState}," +
        $"IOKState={IOKState}," +
        $"PUKState={PUKState}," +
        $"PINState={PINState}," +
        $"QPINState={QPINState}," +
        $"Message={Message}}}";
}

public class ProIdPinIssueResolveTask : IIssueResolveTask
{
    private const bool DebugOutput = false;
    private const string NavigatePinCommandName = "NavigatePinCommand";
    private const string NavigateCardCommandName = "NavigateCardCommand";
    private const string InitializePinObjectCommandName = "InitializePinObjectCommand";
    private const string ChangePinObjectCommandName = "ChangePinObjectCommand";
    private const string UnblockPinObjectCommandName = "UnblockPinObjectCommand";
    private const string RemoteUnblockPinCommandName = "RemoteUnblockPinCommand";
    private const string RemoteUnblockPukCommandName = "RemoteUnblockPukCommand";
    private const string CardNumberPlaceholder = "#CardNumber#";
    private const string CardIdPlaceholder = "#CardId#";

    /// <summary>
    /// Markup of the form {action command=... text=... parameter=...}, where command names the
    /// command to run, text is the visible label and parameter is its argument. The doubled braces
    /// give single braces, so this is {action command="NavigatePinCommand" text="PIN"
    /// parameter="#PIN#"}. The #PIN# token stays as it is here and is replaced with the card's PIN
    /// navigation id by ExpandCommandParameter.
    /// </summary>
    private static readonly string PinNavigationAction =
        $"{{action command=\"{NavigatePinCommandName}\" text=\"" +
        $"{nameof(PinType.PIN)}\" parameter=\"#{nameof(PinType.PIN)}#\"}}";

    private static readonly string PukNavigationAction =
        $"{{action command=\"{NavigatePinCommandName}\" text=\"" +
        $"{nameof(PinType.PUK)}\" parameter=\"#{nameof(PinType.PUK)}#\"}}";

    private static readonly string QPinNavigationAction =
        $"{{action command=\"{NavigatePinCommandName}\" text=\"" +
        $"{nameof(PinType.QPIN)}\" parameter=\"#{nameof(PinType.QPIN)}#\"}}";

    /// <summary>
    /// The label comes from a resource format string with the PIN type name as its argument. It is
    /// computed once, when the type is first initialized, so it does not follow later culture
    /// changes.
    /// </summary>
    private static readonly string InitializePukAction =
        $"{{action command=\"{InitializePinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_InitializePinObject, nameof(PinType.PUK))}\" parameter=\"#{nameof(PinType.PUK)}#\"}}";

    private static readonly string InitializePinAction =
        $"{{action command=\"{InitializePinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_InitializePinObject, nameof(PinType.PIN))}\" parameter=\"#{nameof(PinType.PIN)}#\"}}";

    private static readonly string InitializeQPinAction =
        $"{{action command=\"{InitializePinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_InitializePinObject, nameof(PinType.QPIN))}\" parameter=\"#{nameof(PinType.QPIN)}#\"}}";

    private static readonly string UnblockPinAction =
        $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_UnblockPinObject, nameof(PinType.PIN))}\" parameter=\"#{nameof(PinType.PIN)}#\"}}";

    private static readonly string UnblockPukAction =
        $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_UnblockPinObject, nameof(PinType.PUK))}\" parameter=\"#{nameof(PinType.PUK)}#\"}}";

    private static readonly string UnblockQPinAction =
        $"{{action command=\"{UnblockPinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_UnblockPinObject, nameof(PinType.QPIN))}\" parameter=\"#{nameof(PinType.QPIN)}#\"}}";

    /// <summary>
    /// Unlike the local unblock actions, the remote ones pass the #CardId# token, which is replaced
    /// with the card's navigation id, rather than a PIN object token.
    /// </summary>
    private static readonly string RemoteUnblockPinAction =
        $"{{action command=\"{RemoteUnblockPinCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_UnblockPinObject, nameof(PinType.PIN))}\" parameter=\"{CardIdPlaceholder}\"}}";

    private static readonly string RemoteUnblockPukAction =
        $"{{action command=\"{RemoteUnblockPukCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_UnblockPinObject, nameof(PinType.PUK))}\" parameter=\"{CardIdPlaceholder}\"}}";

    private static readonly string ChangeQPinAction =
        $"{{action command=\"{ChangePinObjectCommandName}\" text=\"" +
        $"{string.Format(StringResources.ProIdPinIssueResolveTask_ActionText_ChangePinObject, nameof(PinType.QPIN))}\" parameter=\"#{nameof(PinType.QPIN)}#\"}}";

    /// <summary>
    /// Both text and parameter are card tokens: ExpandCommandParameters turns #CardNumber# into the
    /// card's serial number and #CardId# into its navigation id.
    /// </summary>
    private static readonly string CardNavigationAction =
        $"{{action command=\"{NavigateCardCommandName}\" text=\"{CardNumberPlaceholder}\" parameter=\"{CardIdPlaceholder}\"}}";

    /// <summary>
    /// This is an instance field rather than a static one because its label is localized through
    /// the injected ILocalizationService. The constructor assigns it before PinMap is built, since
    /// rule 12 formats it into its message; string.Format would insert a null here as an empty
    /// string and drop the action from the text.
    /// </summary>
    private readonly string AdminKeyNavigationAction;

    private readonly IMainWindowContext mainWindowContext;
    private readonly IPinActionsService pinActionsService;
    private readonly INavigationIdGeneratorService navigationIdGeneratorService;
    private readonly ILocalizationService localizationService;
    /// <summary>
    /// The rule table is built once per instance. AnalyzeCard walks it in order, so the issues for
    /// one card come out in Id order.
    /// </summary>
    private readonly List<PinMapItem> PinMap;

    /// <summary>
    /// With firstForm false, only PinType.Admin uses the second-form text; every other type falls
    /// back to the first form.
    /// </summary>
    private string LocalizePinType(PinType pinType, bool firstForm = true)
    {
        return firstForm
            ? localizationService.GetPinObjectFirstFormText(pinType)
            : pinType == PinType.Admin
                ? localizationService.GetPinObjectSecondFormText(pinType)
                : localizationService.GetPinObjectFirstFormText(pinType);
    }

    /// <summary>
    /// Each item sets only the states it depends on. Rules overlap, so one card can raise several
    /// issues: a card whose PUK, PIN and admin key are all blocked matches rules 5, 10, 11 and 12.
    /// string.Format fills the resource's {0}, {1}, ... slots in argument order, so each argument
    /// list must line up with its resource text.
    /// </summary>
    private List<PinMapItem> GetPinMapList()
        =>
        [
            new PinMapItem
            {
                Id = 1,
                PUKState = PinState.Valid,
                PINState = PinState.Uninitialized,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_01,
                    PinNavigationAction,
                    CardNavigationAction,
                    InitializePinAction,
                    PukNavigationAction),
            },
            new PinMapItem
            {
                Id = 2,
                PUKState = PinState.Valid,
                QPINState = PinState.Uninitialized,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_02,
                    QPinNavigationAction,
                    CardNavigationAction,
                    InitializeQPinAction,
                    PukNavigationAction)
            },
            new PinMapItem
            {
                Id = 3,
                PUKState = PinState.Valid,
                PINState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_03,
                    PinNavigationAction,
                    CardNavigationAction,
                    UnblockPinAction,
                    PukNavigationAction)
            },
            new PinMapItem
            {
                Id = 4,
                PUKState = PinState.Valid,
                QPINState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_04,
                    QPinNavigationAction,
                    CardNavigationAction,
                    UnblockQPinAction,
                    PukNavigationAction)
            },
            new PinMapItem
            {
                Id = 5,
                PUKState = PinState.Blocked,
                PINState = PinState.Blocked,
                AdminKeyState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_05,
                    PinNavigationAction,
                    CardNavigationAction,
                    PukNavigationAction)
            },
            new PinMapItem
            {
                Id = 6,
                PUKState = PinState.Blocked,
                QPINState = PinState.Blocked,
                AdminKeyState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_06,
                    QPinNavigationAction,
                    CardNavigationAction,
                    PukNavigationAction)
            },
            new PinMapItem
            {
                Id = 7,
                PUKState = PinState.Temporary,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_07,
                    PukNavigationAction,
                    CardNavigationAction,
                    InitializePukAction)
            },
            new PinMapItem
            {
                Id = 8,
                PINState = PinState.Temporary,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_08,
                    PinNavigationAction,
                    CardNavigationAction,
                    InitializePinAction)
            },
            new PinMapItem
            {
                Id = 9,
                QPINState = PinState.Temporary,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_09,
                    QPinNavigationAction,
                    CardNavigationAction,
                    ChangeQPinAction)
            },
            new PinMapItem
            {
                Id = 10,
                PUKState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_10,
                    PukNavigationAction,
                    CardNavigationAction,
                    RemoteUnblockPukAction)
            },
            new PinMapItem
            {
                Id = 11,
                PUKState = PinState.Blocked,
                PINState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_11,
                    PinNavigationAction,
                    CardNavigationAction,
                    RemoteUnblockPinAction)
            },
            new PinMapItem
            {
                Id = 12,
                AdminKeyState = PinState.Blocked,
                Message = string.Format(StringResources.ProIdPinIssueResolveTask_PinMap_12,
                    AdminKeyNavigationAction,
                    CardNavigationAction)
            },
        ];

    /// <summary>
    /// Upper-cases only the first character, using the current culture, so "abc" becomes "Abc".
    /// Null and empty input are returned unchanged.
    /// </summary>
    private string FirstCharToUpper(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;
        return input.First().ToString().ToUpper() + input[1..];
    }

    /// <summary>
    /// The dependencies are nullable in the signature, but each is passed to Guard.ThrowIfNull
    /// before it is stored. The last two steps must keep their order: AdminKeyNavigationAction
    /// needs localizationService, and PinMap needs AdminKeyNavigationAction.
    /// </summary>
    public ProIdPinIssueResolveTask(
        IMainWindowContext? mainWindowContext,
        IPinActionsService? pinActionsService,
        INavigationIdGeneratorService? navigationIdGeneratorService,
        ILocalizationService? localizationService)
    {
        Guard.ThrowIfNull(mainWindowContext);
        Guard.ThrowIfNull(pinActionsService);
        Guard.ThrowIfNull(navigationIdGeneratorService);
        Guard.ThrowIfNull(localizationService);
        this.mainWindowContext = mainWindowContext;
        this.pinActionsService = pinActionsService;
        this.navigationIdGeneratorService = navigationIdGeneratorService;
        this.localizationService = localizationService;
        AdminKeyNavigationAction =
            $"{{action command=\"{NavigatePinCommandName}\" text=\"" +
            $"{FirstCharToUpper(LocalizePinType(PinType.Admin))}\" parameter=\"#AdminKey#\"}}";
        PinMap = GetPinMapList();
    }

    /// <summary>
    /// Cards are gathered into a list before analysis. Each issue's message is expanded for the
    /// card that raised it before the issue is added. A null context or a null CardReaders
    /// collection yields an empty list.
    /// </summary>
    public IEnumerable<IssueResolveInfo> GetIssueResolve(CancellationToken cancellationToken)
    {
        var cardReaders = mainWindowContext?.CardReaders?.ToList();
        var supportedCards = GetSupportedCards(cardReaders).ToList();
        var resolveInfoList = new List<IssueResolveInfo>();

        foreach (var cardInfo in supportedCards)
            foreach (var issueResolveInfo in AnalyzeCard(cardInfo))
            {
                // AnalyzeCard creates a fresh IssueResolveInfo for each match, so rewriting its
                // Message here leaves the template string in PinMap as it was.
                ExpandCommandParameters(issueResolveInfo, cardInfo);
                resolveInfoList.Add(issueResolveInfo);
            }

        return resolveInfoList;
    }

    /// <summary>
    /// Replaces the PIN object tokens first and the card tokens after them. string.Replace
    /// substitutes every occurrence, so a message that names the PIN twice gets the same id in both
    /// places.
    /// </summary>
    private void ExpandCommandParameters(IssueResolveInfo resolveInfo, CardInfo cardInfo)
    {
        ExpandCommandParameter(resolveInfo, cardInfo, PinType.PIN);
        ExpandCommandParameter(resolveInfo, cardInfo, PinType.PUK);
        ExpandCommandParameter(resolveInfo, cardInfo, PinType.QPIN);
        ExpandCommandParameter(resolveInfo, cardInfo, PinType.Admin);

        ExpandPlaceholder(resolveInfo, CardNumberPlaceholder, cardInfo.SerialNumber);
        ExpandPlaceholder(resolveInfo, CardIdPlaceholder, navigationIdGeneratorService.GetCardInfoId(cardInfo));
    }

    private void ExpandCommandParameter(IssueResolveInfo resolveInfo, CardInfo cardInfo, PinType pinType)
    {
        // When the card has no object of this type, the token stays in the message unchanged.
        var pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
        if (pinInfo == null)
            return;
        var pinId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
        // For example, PinType.PUK yields "#PUK#", the same token used in the action strings. The
        // Admin type yields "#AdminKey#", its enum name, the token AdminKeyNavigationAction uses.
        var pinPlaceholder = $"#{pinType}#";
        ExpandPlaceholder(resolveInfo, pinPlaceholder, pinId);
    }

    private void ExpandPlaceholder(IssueResolveInfo resolveInfo, string placeholder, string value)
    {
        resolveInfo.Message = resolveInfo.Message.Replace(placeholder, value);
    }

    /// <summary>
    /// Keeps readers that have a present, supported card and at least one ProId card. It then
    /// returns every card of those readers, not only the ProId ones.
    /// </summary>
    private IEnumerable<CardInfo> GetSupportedCards(IList<ReaderInfoViewModel>? cardReaders)
    {
        if (cardReaders == null)
            return [];

        return cardReaders.Where(cr => cr.ReaderInfo.IsCardPresent
                                       && cr.ReaderInfo.IsCardSupported
                                       && cr.Cards != null
                                       && cr.Cards.Any(c => c.CardInfo.Family == CardFamily.ProId))
            .SelectMany(cr => cr.Cards?.Select(c => c.CardInfo));
    }

    /// <summary>
    /// Lazily yields one Critical, user-actionable issue per matching rule, in table order. A card
    /// that matches no rule yields nothing.
    /// </summary>
    private IEnumerable<IssueResolveInfo> AnalyzeCard(CardInfo cardInfo)
    {
        foreach (var pinMapItem in PinMap)
        {
            if (IsPinMapItemMatch(pinMapItem, cardInfo))
            {
                yield return new IssueResolveInfo
                {
                    Priority = IssueResolvePriority.Critical,
                    Type = IssueResolveType.UserActionable,
                    Message = pinMapItem.Message
                };
            }
        }
    }

    /// <summary>
    /// A card matches when every state the rule sets holds. The checks run PUK, PIN, QPIN, then
    /// AdminKey; once one fails, the later ones return early without querying the card.
    /// </summary>
    private bool IsPinMapItemMatch(PinMapItem pinMapItem, CardInfo cardInfo)
    {
        var match = true;
        IsPinStateMatch(ref match, PinType.PUK, cardInfo, pinMapItem.PUKState);
        IsPinStateMatch(ref match, PinType.PIN, cardInfo, pinMapItem.PINState);
        IsPinStateMatch(ref match, PinType.QPIN, cardInfo, pinMapItem.QPINState);
        IsPinStateMatch(ref match, PinType.Admin, cardInfo, pinMapItem.AdminKeyState);
        return match;
    }

    /// <summary>
    /// Looks up the PIN object for the type and leaves the state test to the overload below. QPIN
    /// is looked up only on ProId_v3 cards and the admin key only on ProId cards, so a rule that
    /// sets either state fails on any other card. A PinState.None requirement leaves match
    /// untouched.
    /// </summary>
    private void IsPinStateMatch(ref bool match, PinType pinType, CardInfo cardInfo, PinState pinState)
    {
        if (pinState == PinState.None)
            return;

        if (!match)
            return;

        PinInfo? pinInfo = null;
        if (pinType == PinType.QPIN)
        {
            if (cardInfo.Family == CardFamily.ProId && cardInfo.Type == CardType.ProId_v3)
                pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            if (pinInfo == null)
            {
                match = false;
                return;
            }
        }
        else if (pinType == PinType.Admin)
        {
            if (cardInfo.Family == CardFamily.ProId)
                pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            if (pinInfo == null)
            {
                match = false;
                return;
            }
        }
        else
        {
            // A missing PIN or PUK object clears match, so an item that requires its state never
            // matches.
            pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
            if (pinInfo == null)
            {
                match = false;
                return;
            }
        }

        IsPinStateMatch(ref match, pinInfo, cardInfo, pinState);
    }

    /// <summary>
    /// Combines with &amp;=, so a false from an earlier check is never reset. Uninitialized holds
    /// when the object is not initialized. A state outside the four cases leaves match as it was.
    /// </summary>
    private void IsPinStateMatch(ref bool match, PinInfo pinInfo, CardInfo cardInfo, PinState pinState)
    {
        switch (pinState)
        {
            case PinState.Uninitialized:
                match &= !cardInfo.GetIsPinInitialized(pinInfo);
                break;
            case PinState.Blocked:
                match &= cardInfo.GetIsPinBlocked(pinInfo);
                break;
            case PinState.Temporary:
                match &= cardInfo.GetIsPinTemporary(pinInfo);
                break;
            case PinState.Valid:
                match &= cardInfo.GetIsPinValid(pinInfo);
                break;
        }
    }
}
