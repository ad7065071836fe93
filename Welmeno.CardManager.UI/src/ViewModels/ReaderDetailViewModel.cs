/*
 * Backs the reader detail view. Run takes a ReaderInfoViewModel from the navigation context and
 * copies it through the mapping service. It then overwrites the shown fields with explicit values
 * and localized fallback texts, and finally builds the list of status notes about the inserted
 * card. Mapping must happen before validation, because the validation reads Card and
 * ReadCardException, and both are set while mapping. The constructor builds two relay commands.
 * The refresh command defers entirely to the global refresh command. The support command opens the
 * diagnostics report dialog whenever the main window context is not busy.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.Views;

#endregion

namespace Welmeno.CardManager.ViewModels
{
  public class PinInfoText
  {
    public string Text { get; set; }
  }
  
  /// <summary>
  /// One status note for the detail view: a status and a localized message. ValidateCard is what
  /// creates these notes.
  /// </summary>
  public class ReaderAdditionalInfo
  {
    public ReaderInfoStatusType Status { get; set; }
    public string Message { get; set; }
  }
  /// <summary>
  /// Used to display info about a reader node.
  /// </summary>
  public class ReaderDetailViewModel : ViewModelBase, IReaderDetailViewModel, IRunnableViewModel, IWithTitleViewModel
  {
    private readonly IMainWindowContext mainWindowContext;
    private readonly IObjectMappingService objectMappingService;
    private readonly IGlobalCommandHolder globalCommandHolder;
    private readonly ILocalizationService localizationService;
    private readonly INavigationService navigationService;

    /// <summary>
    /// Starts as an empty list so bindings have a value before Run; ValidateReader then replaces it
    /// with a new list on each run.
    /// </summary>
    private List<ReaderAdditionalInfo> additionalInfoList = new List<ReaderAdditionalInfo>();
    private ReaderInfoViewModel context;
    private CardInfoViewModel card;
    private string viewTitle;

    private string name;

    private string communicationType;

    private string vendorName;

    private string vendorIfdType;

    private string vendorIfdVersion;

    private string channelId;

    private string cardName;

    private string cardAtr;
    private Exception readCardException;

    /// <summary>
    /// Mirrors ViewTitle, which is why the ViewTitle setter also raises TitleText.
    /// </summary>
    public string TitleText => ViewTitle;
    
    public string TitleImage => "CardReaderImage";

    /// <summary>
    /// Creates new instance of ReaderDetailViewModel.
    /// </summary>
    public ReaderDetailViewModel(IMainWindowContext mainWindowContext, IObjectMappingService objectMappingService, INavigationService navigationService, IGlobalCommandHolder globalCommandHolder, ILocalizationService localizationService)
    {
      // Every dependency is checked before any field is stored, so a null argument stops
      // construction before the title and commands are set up.
      Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
      Guard.ThrowIfNull(objectMappingService, nameof(objectMappingService));
      Guard.ThrowIfNull(globalCommandHolder, nameof(globalCommandHolder));
      Guard.ThrowIfNull(navigationService, nameof(navigationService));
      Guard.ThrowIfNull(localizationService, nameof(localizationService));

      
      this.mainWindowContext = mainWindowContext;
      this.objectMappingService = objectMappingService;
      this.navigationService = navigationService;
      this.globalCommandHolder = globalCommandHolder;
      this.localizationService = localizationService;

      
      // The localized title is set once, here. InitializeCommands comes last because the command
      // predicates use mainWindowContext and globalCommandHolder, which must already be stored.
      ViewTitle = localizationService.GetLocalizedText("ReaderDetailViewModel_ViewTitle");
      
      InitializeCommands();
    }

    public List<ReaderAdditionalInfo> AdditionalInfoList
    {
      get { return additionalInfoList; }
      set
      {
        // The check compares references for a List, so a different list instance always raises,
        // even with equal contents. ValidateReader relies on this by passing a fresh list each
        // time.
        if (Equals(additionalInfoList, value))
          return;
        additionalInfoList = value;
        RaisePropertyChanged("AdditionalInfoList");
      }
    }
    
    public ReaderInfoViewModel Context
    {
      get { return context; }
      set
      {
        if (Equals(context, value))
          return;
        context = value;
        RaisePropertyChanged("Context");
      }
    }
    
    public CardInfoViewModel Card
    {
      get { return card; }
      set
      {
        if (Equals(card, value))
          return;
        card = value;
        RaisePropertyChanged("Card");
      }
    }
      
    /// <summary>
    /// Gets or sets view title.
    /// </summary>
    public string ViewTitle
    {
      get => viewTitle;
      set
      {
        if(string.Equals(viewTitle, value, StringComparison.Ordinal))
          return;
        viewTitle = value;
        // TitleText reads ViewTitle, so both names are raised.
        RaisePropertyChanged(nameof(TitleText));
        RaisePropertyChanged(nameof(ViewTitle));
      }
    }

    /// <summary>
    /// Name of selected node.
    /// </summary>
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        if (String.Equals(name, value, StringComparison.Ordinal))
          return;
        name = value;
        RaisePropertyChanged("Name");
      }
    }

    /// <summary>
    /// Type of communication used to connect to the card reader.
    /// </summary>
    public string CommunicationType
    {
      get
      {
        return communicationType;
      }
      set
      {
        if (String.Equals(communicationType, value, StringComparison.Ordinal))
          return;
        communicationType = value;
        RaisePropertyChanged("CommunicationType");
      }
    }

    /// <summary>
    /// Name of card reader driver.
    /// </summary>
    public string VendorName
    {
      get
      {
        return vendorName;
      }
      set
      {
        if (String.Equals(vendorName, value, StringComparison.Ordinal))
          return;
        vendorName = value;
        RaisePropertyChanged("VendorName");
      }
    }

    /// <summary>
    /// Vendor IFD type.
    /// </summary>
    public string VendorIfdType
    {
      get
      {
        return vendorIfdType;
      }
      set
      {
        if (String.Equals(vendorIfdType, value, StringComparison.Ordinal))
          return;
        vendorIfdType = value;
        RaisePropertyChanged("VendorIfdType");
      }
    }

    /// <summary>
    /// Version of vendor ifd.
    /// </summary>
    public string VendorIfdVersion
    {
      get
      {
        return vendorIfdVersion;
      }
      set
      {
        if (String.Equals(vendorIfdVersion, value, StringComparison.Ordinal))
          return;
        vendorIfdVersion = value;
        RaisePropertyChanged("VendorIfdVersion");
      }
    }

    /// <summary>
    /// Channeld ID of selected card reader.
    /// </summary>
    public string ChannelId
    {
      get
      {
        return channelId;
      }
      set
      {
        if (String.Equals(channelId, value, StringComparison.Ordinal))
          return;
        channelId = value;
        RaisePropertyChanged("ChannelId");
      }
    }

    /// <summary>
    /// Name of an inserted smart card.
    /// </summary>
    public string CardName
    {
      get
      {
        return cardName;
      }
      set
      {
        if (String.Equals(cardName, value, StringComparison.Ordinal))
          return;
        cardName = value;
        RaisePropertyChanged("CardName");
      }
    }

    /// <summary>
    /// ATR of an inserted smart card.
    /// </summary>
    public string CardAtr
    {
      get
      {
        return cardAtr;
      }
      set
      {
        if (String.Equals(cardAtr, value, StringComparison.Ordinal))
          return;
        cardAtr = value;
        RaisePropertyChanged("CardAtr");
      }
    }

    public Exception ReadCardException
    {
      get { return readCardException; }
      set
      {
        if (Equals(readCardException, value))
          return;
        readCardException = value;
        RaisePropertyChanged("ReadCardException");
      }
    }

    /// <summary>
    /// Command to reload selected card reader.
    /// </summary>
    public RelayCommand RefreshCommand
    {
      get { return refreshCommand; }
      set
      {
        if (Equals(refreshCommand, value))
          return;
        refreshCommand = value;
        RaisePropertyChanged("RefreshCommand");
      }
    }

    public RelayCommand ShowSupportFormCommand
    {
      get { return showSupportFormCommand; }
      set
      {
        if (Equals(showSupportFormCommand, value))
          return;
        showSupportFormCommand = value;
        RaisePropertyChanged("ShowSupportFormCommand");
      }
    }

    /// <summary>
    /// Read live from the main window context on each access; CanShowSupportForm uses it to disable
    /// the support command while busy.
    /// </summary>
    public bool IsBusy => mainWindowContext.IsBusy;

    private RelayCommand refreshCommand;
    private RelayCommand showSupportFormCommand;

    
    public void Run(NavigationContext args)
    {
      // The type pattern fails both for a null ObjectContext and for an object of any other type,
      // and both cases throw. A null args throws even earlier, when ObjectContext is read.
      if (!(args.ObjectContext is ReaderInfoViewModel readerInfoViewModel)) throw new InvalidOperationException("Navigation context is null");
      Context = readerInfoViewModel;

      // The order matters: ValidateReader reads Card and ReadCardException, and both are assigned
      // inside MapProperties.
      MapProperties(Context);
      ValidateReader(Context.ReaderInfo, Card);
      RaiseCanExecuteChanged();
    }

    private void MapProperties(ReaderInfoViewModel infoViewModel)
    {
      // The mapper runs first, so every property assigned below overrides whatever the mapper
      // copied into it.
      objectMappingService.Map(infoViewModel, this);
      
      // Only the reader's first card is shown. Card is null when Cards is null or empty.
      Card = infoViewModel.Cards?.FirstOrDefault();
      
      // The fallback texts are fetched once per mapping and reused by every property below.
      var cardNotInserted = localizationService.GetLocalizedText("ReaderDetailViewModel_ReaderInfo_CardNotInserted");
      var notRecognized = localizationService.GetLocalizedText("ReaderDetailViewModel_ReaderInfo_NotDetected");
      var withKeyPad = localizationService.GetLocalizedText("ReaderDetailViewModel_ReaderInfo_WithKeyPad");
      
      Name = infoViewModel.Name ?? notRecognized;
      VendorName = infoViewModel.VendorName ?? notRecognized;
      // The keypad text is appended only when the card reports pinpad support as true. For
      // example, a VendorIfdType of "X" becomes "X, " followed by the keypad text. A null card, a
      // null CardInfo and a null flag all take the plain branch, where the final ?? "" applies
      // only if the fallback text itself is null.
      VendorIfdType = Card?.CardInfo?.IsPinpadSupported != true
        ? infoViewModel.VendorIfdType ?? notRecognized ?? ""
        : (infoViewModel.VendorIfdType ?? notRecognized) + ", " + withKeyPad;
      CommunicationType = infoViewModel.CommunicationType ?? notRecognized;
      ChannelId = infoViewModel.ChannelId ?? notRecognized;
      // A null ReaderInfo is treated like an absent card, so CardName and CardAtr then show the
      // not-inserted text. With a card present but no name or ATR value, they show the
      // not-detected text instead.
      CardName = !(infoViewModel.ReaderInfo?.IsCardPresent ?? false) ? cardNotInserted : infoViewModel.ReaderInfo?.CardName ?? notRecognized;
      CardAtr = !(infoViewModel.ReaderInfo?.IsCardPresent ?? false) ? cardNotInserted : infoViewModel.ReaderInfo?.CardAtr?.Value ?? notRecognized;
      // Copied onto this view model so that ValidateCard, which Run calls next, can see the read
      // failure.
      ReadCardException = infoViewModel.ReadCardException;
    }
    
    
    private void InitializeCommands()
    {
      RefreshCommand = new RelayCommand(RefreshTree, CanRefreshTree);
      ShowSupportFormCommand = new RelayCommand(ShowSupportForm, CanShowSupportForm);
      
      // Each command is registered under its property name with a getter lambda, which reads the
      // current property value whenever it is invoked.
      RegisterCommand("RefreshCommand", () => RefreshCommand);
      RegisterCommand("ShowSupportFormCommand", () => ShowSupportFormCommand);

    }
    
    
    private bool CanShowSupportForm()
    {
      return !IsBusy;
    }
    
    private void ShowSupportForm()
    {
      // Opens the diagnostics report view as a dialog, passing a new, empty navigation context.
      navigationService.ShowDialog<ReportDiagnosticsView>(new NavigationContext()
      ,true);
    }

    private bool CanRefreshTree()
    {
      // Availability follows the global refresh command, so this command is enabled exactly when
      // the global one is.
      return globalCommandHolder.RefreshCommand.CanExecute;
    }
    
    
    private void RefreshTree()
    {
      // The refresh is handed entirely to the global command; this method touches no local state.
      globalCommandHolder.RefreshCommand.TryExecute();
    }
    
    
    
    
    
    private void ValidateReader(Card.Info.ReaderInfo readerInfo, CardInfoViewModel card)
    {
      // Collects the notes into a new list, so the setter below sees a different instance and
      // raises AdditionalInfoList.
      var infoList = new List<ReaderAdditionalInfo>();

      infoList.AddRange(ValidateCard(readerInfo, card));
      
      // Clear empties the previous list object itself, so any holder of the old reference sees it
      // empty before the new list replaces it.
      AdditionalInfoList?.Clear();
      AdditionalInfoList = infoList;
    }

    /// <summary>
    /// Yields at most one note, since every branch that yields a note then stops or falls through
    /// to a stop. A read exception gives the read-error note. A present but unsupported card gives
    /// the unknown-card note. A present, supported card whose node has no ATR gives the more-info
    /// note. Every other case gives nothing.
    /// </summary>
    private IEnumerable<ReaderAdditionalInfo> ValidateCard(Card.Info.ReaderInfo readerInfo, CardInfoViewModel card)
    {
      // Checked first, so a read failure hides every other note.
      if (ReadCardException != null)
      {
        yield return new ReaderAdditionalInfo()
        {
          Status = ReaderInfoStatusType.Error,
          Message = localizationService.GetLocalizedText("ReaderDetailViewModel_CardValidation_CardReadError"),
        };
        yield break;
      }

      // Without reader info there is nothing further to check, so no note is yielded.
      if (readerInfo == null) yield break;
      if (readerInfo.IsCardPresent && !readerInfo.IsCardSupported)
      {
        yield return new ReaderAdditionalInfo()
        {
          Status = ReaderInfoStatusType.Error,
          Message = localizationService.GetLocalizedText("ReaderDetailViewModel_CardValidation_UnknownCard"),
        };
      }

      // Stops right after the unknown-card note, and yields nothing when no card is inserted.
      if (!readerInfo.IsCardPresent || !readerInfo.IsCardSupported) yield break;
      // The more-info note is yielded only when the first card node is null or its CardAtr is null
      // or empty.
      if (!string.IsNullOrEmpty(card?.CardAtr)) yield break;
      
      yield return new ReaderAdditionalInfo()
      {
        Status = ReaderInfoStatusType.Error,
        Message = localizationService.GetLocalizedText("ReaderDetailViewModel_CardValidation_MoreInfoNeeded"),
      };
    }
  }
}
