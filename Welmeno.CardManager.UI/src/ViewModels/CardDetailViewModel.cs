/*
 * Shows one smart card's details as a bindable view model. Run takes the CardInfoViewModel from
 * the navigation context, copies its values into the properties here through the mapping service,
 * and builds the text, PIN and key-container lists the view binds to. Each PIN action (change,
 * unblock, initialize, remote unblock) is a relay command. Whether it is available depends on the
 * main window context's busy flag and a check in the PIN actions service, and running it navigates
 * to another view with Context. Between Activate and Deactivate, any property change on the main
 * window context re-checks the commands and rebuilds the PIN list, while key import runs
 * asynchronously from a chosen file with retries on a wrong password.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using FluentValidation;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services;
using Enum = System.Enum;
using Environment = System.Environment;

namespace Welmeno.CardManager.ViewModels
{
	public class CardDetailViewModel : ViewModelBase, ICardDetailViewModel, IActivateAwareViewModel, IWithTitleViewModel
	{
		/// <summary>
		/// Maps each PinType to getters for its change, unblock and initialize commands, in that
		/// order. The getters read the command properties only when called, so a command replaced
		/// through its setter is the one the PIN list picks up. It is filled in InitializeCommands,
		/// so it exists before Run or the main window handler reads it.
		/// </summary>
		private Dictionary<PinType, (Func<ICommandBase>, Func<ICommandBase>, Func<ICommandBase>)> commandMapDictionary;
		private readonly IMainWindowContext mainWindowContext;
		private readonly INavigationService navigationService;
		private readonly IGlobalCommandHolder globalCommandHolder;
		private readonly IPinActionsService pinActionsService;
		private readonly IObjectMappingService objectMappingService;
		private readonly IDialogBoxService dialogBoxService;
		private readonly IPinTextService pinTextService;
		private readonly IKeyTextService keyTextService;
		private readonly ILocalizationService localizationService;
		private readonly ICardActionsService cardActionsService;
		private readonly INavigationIdGeneratorService navigationIdGeneratorService;
		private ILogger logger;
		private CardInfoViewModel context;
		private string viewTitle;
		private string cardName;
		private string cardAtr;
		private string cardModuleName;
		private string serialNumber;
		private string fullSerialNumber;
		private uint? freeSpace;
		private uint? freeKeyContainers;
		private uint? totalKeyContainers;
		private string containersText;
		private string freeSpaceText;
		private IList<PinVisualInfo> pinList;
		private IList<ContainerVisualInfo> containerList;
		private string unblockPukCommandName;
		private string unblockPukCommandToolTip;
		private RelayCommand changePinCommand;
		private RelayCommand changeQPinCommand;
		private RelayCommand changePukCommand;
		private RelayCommand changeDokCommand;
		private RelayCommand changeIokCommand;
		private RelayCommand changeAdminKeyCommand;
		private RelayCommand unblockPinCommand;
		private RelayCommand unblockPukCommand;
		private RelayCommand unblockQPinCommand;
		private RelayCommand unblockDokCommand;
		private RelayCommand unblockIokCommand;
		private RelayCommand initializePinCommand;
		private RelayCommand initializePukCommand;
		private RelayCommand initializeQPinCommand;
		private RelayCommand<PinType> remoteUnblockPinObjectCommand;
		private bool isPinBlocked;
		private bool isPukBlocked;
		private bool isQPinBlocked;
		private bool isDokBlocked;
		private bool isIokBlocked;
		private bool isAdminKeyBlocked;
		private RelayCommand nullCommand;
		private RelayCommand<KeyInfo> keyDetailCommand;
		private RelayCommand<string> pinObjectDetailCommand;
		private RelayCommand importKeyFromFileCommand;
		private RelayCommand importCaCertificateFromFileCommand;

		/// <summary>
		/// Derived from ViewTitle, whose setter also raises a change notification for this
		/// property.
		/// </summary>
		public string TitleText => ViewTitle;
		public string TitleImage => "CardImage";

		public CardDetailViewModel(IMainWindowContext mainWindowContext, INavigationService navigationService, IGlobalCommandHolder globalCommandHolder, 
			IObjectMappingService objectMappingService, INavigationIdGeneratorService navigationIdGeneratorService, IPinActionsService pinActionsService, 
			ICardActionsService cardActionsService, IDialogBoxService dialogBoxService, IPinTextService pinTextService, 
			IKeyTextService keyTextService, ILocalizationService localizationService)
		{
			// Every dependency is checked with Guard.ThrowIfNull before any field is assigned.
			Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
			Guard.ThrowIfNull(navigationService, nameof(navigationService));
			Guard.ThrowIfNull(globalCommandHolder, nameof(globalCommandHolder));
			Guard.ThrowIfNull(objectMappingService, nameof(objectMappingService));
			Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
			Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
			Guard.ThrowIfNull(cardActionsService, nameof(cardActionsService));
			Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
			Guard.ThrowIfNull(pinTextService, nameof(pinTextService));
			Guard.ThrowIfNull(keyTextService, nameof(keyTextService));
			Guard.ThrowIfNull(localizationService, nameof(localizationService));

			this.mainWindowContext = mainWindowContext;
			this.navigationService = navigationService;
			this.globalCommandHolder = globalCommandHolder;
			this.objectMappingService = objectMappingService;
			this.navigationIdGeneratorService = navigationIdGeneratorService;
			this.pinActionsService = pinActionsService;
			this.cardActionsService = cardActionsService;
			this.dialogBoxService = dialogBoxService;
			this.pinTextService = pinTextService;
			this.keyTextService = keyTextService;
			this.localizationService = localizationService;
			ViewTitle = localizationService.GetLocalizedText("CardDetailViewModel_ViewTitle");
			// Commands and commandMapDictionary are created here, in the constructor, because
			// MapProperties and the main window handler read them to build the PIN list.
			InitializeCommands();
		}

		/// <summary>
		/// Setters in this class return early when the value is unchanged, so PropertyChanged fires
		/// only on a real change. Strings compare ordinally, nullable numbers by Nullable.Equals
		/// and the rest by Equals.
		/// </summary>
		public ILogger Logger
		{
			get => logger;
			set
			{
				if (Equals(logger, value))
				{
					return;
				}

				logger = value;
				RaisePropertyChanged(nameof(Logger));
			}
		}

		public CardInfoViewModel Context
		{
			get => context;
			set
			{
				if (Equals(context, value))
				{
					return;
				}

				context = value;
				RaisePropertyChanged(nameof(Context));
			}
		}

		public string ViewTitle
		{
			get => viewTitle;
			set
			{
				if (String.Equals(viewTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				viewTitle = value;
				// TitleText only returns ViewTitle, so it is raised here as well; without this,
				// bindings to TitleText would not refresh when the title changes.
				RaisePropertyChanged(nameof(TitleText));
				RaisePropertyChanged(nameof(ViewTitle));
			}
		}

		public string CardName
		{
			get => cardName;
			set
			{
				if (String.Equals(cardName, value, StringComparison.Ordinal))
				{
					return;
				}

				cardName = value;
				RaisePropertyChanged(nameof(CardName));
			}
		}

		public string CardAtr
		{
			get => cardAtr;
			set
			{
				if (String.Equals(cardAtr, value, StringComparison.Ordinal))
				{
					return;
				}

				cardAtr = value;
				RaisePropertyChanged(nameof(CardAtr));
			}
		}

		public string CardModuleName
		{
			get => cardModuleName;
			set
			{
				if (String.Equals(cardModuleName, value, StringComparison.Ordinal))
				{
					return;
				}

				cardModuleName = value;
				RaisePropertyChanged(nameof(CardModuleName));
			}
		}

		public string SerialNumber
		{
			get => serialNumber;
			set
			{
				if (String.Equals(serialNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				serialNumber = value;
				RaisePropertyChanged(nameof(SerialNumber));
			}
		}

		public string FullSerialNumber
		{
			get => fullSerialNumber;
			set
			{
				if (String.Equals(fullSerialNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				fullSerialNumber = value;
				RaisePropertyChanged(nameof(FullSerialNumber));
			}
		}

		public uint? FreeSpace
		{
			get => freeSpace;
			set
			{
				if (Nullable.Equals(freeSpace, value))
				{
					return;
				}

				freeSpace = value;
				RaisePropertyChanged(nameof(FreeSpace));
			}
		}

		public uint? FreeKeyContainers
		{
			get => freeKeyContainers;
			set
			{
				if (Nullable.Equals(freeKeyContainers, value))
				{
					return;
				}

				freeKeyContainers = value;
				RaisePropertyChanged(nameof(FreeKeyContainers));
			}
		}

		public uint? TotalKeyContainers
		{
			get => totalKeyContainers;
			set
			{
				if (Nullable.Equals(totalKeyContainers, value))
				{
					return;
				}

				totalKeyContainers = value;
				RaisePropertyChanged(nameof(TotalKeyContainers));
			}
		}

		public string ContainersText
		{
			get => containersText;
			set
			{
				if (String.Equals(containersText, value, StringComparison.Ordinal))
				{
					return;
				}

				containersText = value;
				RaisePropertyChanged(nameof(ContainersText));
			}
		}

		public string FreeSpaceText
		{
			get => freeSpaceText;
			set
			{
				if (String.Equals(freeSpaceText, value, StringComparison.Ordinal))
				{
					return;
				}

				freeSpaceText = value;
				RaisePropertyChanged(nameof(FreeSpaceText));
			}
		}

		/// <summary>
		/// PinList and ContainerList have private setters and are replaced with new lists rather
		/// than changed in place, so each rebuild raises exactly one PropertyChanged.
		/// </summary>
		public IList<PinVisualInfo> PinList
		{
			get => pinList;
			private set
			{
				if (Equals(pinList, value))
				{
					return;
				}

				pinList = value;
				RaisePropertyChanged(nameof(PinList));
			}
		}

		public IList<ContainerVisualInfo> ContainerList
		{
			get => containerList;
			private set
			{
				if (Equals(containerList, value))
				{
					return;
				}

				containerList = value;
				RaisePropertyChanged(nameof(ContainerList));
			}
		}

		/// <summary>
		/// Label and tooltip for the PUK button. SetCommands switches them between the unblock and
		/// the initialize wording, depending on whether the card's PUK is initialized.
		/// </summary>
		public string UnblockPukCommandName
		{
			get => unblockPukCommandName;
			set
			{
				if (String.Equals(unblockPukCommandName, value, StringComparison.Ordinal))
				{
					return;
				}

				unblockPukCommandName = value;
				RaisePropertyChanged(nameof(UnblockPukCommandName));
			}
		}

		public string UnblockPukCommandToolTip
		{
			get => unblockPukCommandToolTip;
			set
			{
				if (String.Equals(unblockPukCommandToolTip, value, StringComparison.Ordinal))
				{
					return;
				}

				unblockPukCommandToolTip = value;
				RaisePropertyChanged(nameof(UnblockPukCommandToolTip));
			}
		}

		public RelayCommand ChangePinCommand
		{
			get => changePinCommand;
			set
			{
				if (Equals(changePinCommand, value))
				{
					return;
				}

				changePinCommand = value;
				RaisePropertyChanged(nameof(ChangePinCommand));
			}
		}

		public RelayCommand ChangeQPinCommand
		{
			get => changeQPinCommand;
			set
			{
				if (Equals(changeQPinCommand, value))
				{
					return;
				}

				changeQPinCommand = value;
				RaisePropertyChanged(nameof(ChangeQPinCommand));
			}
		}

		public RelayCommand ChangePukCommand
		{
			get => changePukCommand;
			set
			{
				if (Equals(changePukCommand, value))
				{
					return;
				}

				changePukCommand = value;
				RaisePropertyChanged(nameof(ChangePukCommand));
			}
		}

		public RelayCommand ChangeDokCommand
		{
			get => changeDokCommand;
			set
			{
				if (Equals(changeDokCommand, value))
				{
					return;
				}

				changeDokCommand = value;
				RaisePropertyChanged(nameof(ChangeDokCommand));
			}
		}

		public RelayCommand ChangeIokCommand
		{
			get => changeIokCommand;
			set
			{
				if (Equals(changeIokCommand, value))
				{
					return;
				}

				changeIokCommand = value;
				RaisePropertyChanged(nameof(ChangeIokCommand));
			}
		}

		public RelayCommand ChangeAdminKeyCommand
		{
			get => changeAdminKeyCommand;
			set
			{
				if (Equals(changeAdminKeyCommand, value))
				{
					return;
				}

				changeAdminKeyCommand = value;
				RaisePropertyChanged(nameof(ChangeAdminKeyCommand));
			}
		}

		public RelayCommand UnblockPinCommand
		{
			get => unblockPinCommand;
			set
			{
				if (Equals(unblockPinCommand, value))
				{
					return;
				}

				unblockPinCommand = value;
				RaisePropertyChanged(nameof(UnblockPinCommand));
			}
		}

		public RelayCommand UnblockPukCommand
		{
			get => unblockPukCommand;
			set
			{
				if (Equals(unblockPukCommand, value))
				{
					return;
				}

				unblockPukCommand = value;
				RaisePropertyChanged(nameof(UnblockPukCommand));
			}
		}

		public RelayCommand UnblockQPinCommand
		{
			get => unblockQPinCommand;
			set
			{
				if (Equals(unblockQPinCommand, value))
				{
					return;
				}

				unblockQPinCommand = value;
				RaisePropertyChanged(nameof(UnblockQPinCommand));
			}
		}

		public RelayCommand UnblockDokCommand
		{
			get => unblockDokCommand;
			set
			{
				if (Equals(unblockDokCommand, value))
				{
					return;
				}

				unblockDokCommand = value;
				RaisePropertyChanged(nameof(UnblockDokCommand));
			}
		}

		public RelayCommand UnblockIokCommand
		{
			get => unblockIokCommand;
			set
			{
				if (Equals(unblockIokCommand, value))
				{
					return;
				}

				unblockIokCommand = value;
				RaisePropertyChanged(nameof(UnblockIokCommand));
			}
		}

		public RelayCommand InitializePinCommand
		{
			get => initializePinCommand;
			set
			{
				if (Equals(initializePinCommand, value))
				{
					return;
				}

				initializePinCommand = value;
				RaisePropertyChanged(nameof(InitializePinCommand));
			}
		}

		public RelayCommand InitializePukCommand
		{
			get => initializePukCommand;
			set
			{
				if (Equals(initializePukCommand, value))
				{
					return;
				}

				initializePukCommand = value;
				RaisePropertyChanged(nameof(InitializePukCommand));
			}
		}

		public RelayCommand InitializeQPinCommand
		{
			get => initializeQPinCommand;
			set
			{
				if (Equals(initializeQPinCommand, value))
				{
					return;
				}

				initializeQPinCommand = value;
				RaisePropertyChanged(nameof(InitializeQPinCommand));
			}
		}

		public RelayCommand<PinType> RemoteUnblockPinObjectCommand
		{
			get => remoteUnblockPinObjectCommand;
			set
			{
				if (Equals(remoteUnblockPinObjectCommand, value))
				{
					return;
				}

				remoteUnblockPinObjectCommand = value;
				RaisePropertyChanged(nameof(RemoteUnblockPinObjectCommand));
			}
		}

		/// <summary>
		/// Each of these flags is set in MapProperties by GetIsPinObjectBlocked, and is also true
		/// when the card has no PIN object of that type.
		/// </summary>
		public bool IsPinBlocked
		{
			get => isPinBlocked;
			set
			{
				if (isPinBlocked == value)
				{
					return;
				}

				isPinBlocked = value;
				RaisePropertyChanged(nameof(IsPinBlocked));
			}
		}

		public bool IsPukBlocked
		{
			get => isPukBlocked;
			set
			{
				if (isPukBlocked == value)
				{
					return;
				}

				isPukBlocked = value;
				RaisePropertyChanged(nameof(IsPukBlocked));
			}
		}

		public bool IsQPinBlocked
		{
			get => isQPinBlocked;
			set
			{
				if (isQPinBlocked == value)
				{
					return;
				}

				isQPinBlocked = value;
				RaisePropertyChanged(nameof(IsQPinBlocked));
			}
		}

		public bool IsDokBlocked
		{
			get => isDokBlocked;
			set
			{
				if (isDokBlocked == value)
				{
					return;
				}

				isDokBlocked = value;
				RaisePropertyChanged(nameof(IsDokBlocked));
			}
		}

		public bool IsIokBlocked
		{
			get => isIokBlocked;
			set
			{
				if (isIokBlocked == value)
				{
					return;
				}

				isIokBlocked = value;
				RaisePropertyChanged(nameof(IsIokBlocked));
			}
		}

		public bool IsAdminKeyBlocked
		{
			get => isAdminKeyBlocked;
			set
			{
				if (isAdminKeyBlocked == value)
				{
					return;
				}

				isAdminKeyBlocked = value;
				RaisePropertyChanged(nameof(IsAdminKeyBlocked));
			}
		}

		public RelayCommand NullCommand
		{
			get => nullCommand;
			set
			{
				if (Equals(nullCommand, value))
				{
					return;
				}

				nullCommand = value;
				RaisePropertyChanged(nameof(NullCommand));
			}
		}

		public RelayCommand<KeyInfo> KeyDetailCommand
		{
			get => keyDetailCommand;
			set
			{
				if (Equals(keyDetailCommand, value))
				{
					return;
				}

				keyDetailCommand = value;
				RaisePropertyChanged(nameof(KeyDetailCommand));
			}
		}

		public RelayCommand<string> PinObjectDetailCommand
		{
			get => pinObjectDetailCommand;
			set
			{
				if (Equals(pinObjectDetailCommand, value))
				{
					return;
				}

				pinObjectDetailCommand = value;
				RaisePropertyChanged(nameof(PinObjectDetailCommand));
			}
		}

		public RelayCommand ImportKeyFromFileCommand
		{
			get => importKeyFromFileCommand;
			set
			{
				if (Equals(importKeyFromFileCommand, value))
				{
					return;
				}

				importKeyFromFileCommand = value;
				RaisePropertyChanged(nameof(ImportKeyFromFileCommand));
			}
		}

		public RelayCommand ImportCaCertificateFromFileCommand
		{
			get => importCaCertificateFromFileCommand;
			private set
			{
				if (Equals(importCaCertificateFromFileCommand, value))
				{
					return;
				}

				importCaCertificateFromFileCommand = value;
				RaisePropertyChanged(nameof(ImportCaCertificateFromFileCommand));
			}
		}

		/// <summary>
		/// Read from the main window context on every call and raises no change itself. The
		/// PropertyChanged handler attached in Activate is what makes the commands check it again.
		/// </summary>
		public bool IsBusy => mainWindowContext.IsBusy;

		/// <summary>
		/// Entry point after navigation. Expects args.ObjectContext to be a CardInfoViewModel and
		/// throws InvalidOperationException otherwise, including when it is null.
		/// </summary>
		public void Run(NavigationContext args)
		{
			// Clears errors left from a previous card before the new context is loaded.
			ClearValidationErrors();
			Context = args.ObjectContext as CardInfoViewModel ?? throw new InvalidOperationException("Navigation context is null");
			MapProperties(Context);
			// Commands are re-evaluated last, after Context and the mapped values they depend on
			// are in place.
			RaiseCanExecuteChanged();
		}

		private void MapProperties(CardInfoViewModel infoViewModel)
		{
		    // The mapping must run first, because the text lines below read FreeSpace and the
		    // container counts that it sets.
		    objectMappingService.Map(infoViewModel, this);
		    // For a FreeSpace of 1024 this gives "1024 B"; a null FreeSpace leaves just " B".
		    FreeSpaceText = $"{FreeSpace} B";
		    // Shows used over total containers: a TotalKeyContainers of 6 and FreeKeyContainers of
		    // 4 give "2/6". If either value is null, the difference is null and the text starts
		    // with "/".
		    ContainersText = $"{TotalKeyContainers - FreeKeyContainers}/{TotalKeyContainers}";
		    // Copied into a new List so the setter sees a different reference and raises
		    // PropertyChanged.
		    PinList = new List<PinVisualInfo>(GetPinVisualInfoList(infoViewModel, commandMapDictionary));
		    // The getter hands out KeyDetailCommand, so every occupied container tile uses the
		    // same key-detail command.
		    ContainerList = new List<ContainerVisualInfo>(GetContainerVisualInfoList(infoViewModel, () => KeyDetailCommand));
		    
		    IsPinBlocked = GetIsPinObjectBlocked(PinType.Pin);
		    IsPukBlocked = GetIsPinObjectBlocked(PinType.Puk);
		    IsQPinBlocked = GetIsPinObjectBlocked(PinType.QPin);
		    IsIokBlocked = GetIsPinObjectBlocked(PinType.Iok);
		    IsDokBlocked = GetIsPinObjectBlocked(PinType.Dok);
		    IsAdminKeyBlocked = GetIsPinObjectBlocked(PinType.AdminKey);
		    // Updates the PUK button label and tooltip for the current card.
		    SetCommands(Context?.CardInfo);
		}

		/// <summary>
		/// Asks the PIN actions service for the card's PIN object of the given type. When there is
		/// none, the type is reported as blocked (true) without further lookup; otherwise the card
		/// decides.
		/// </summary>
		private bool GetIsPinObjectBlocked(PinType pinType)
		{
		    CardInfo cardInfo = Context?.CardInfo;
		    PinInfo pinObjectInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
		    if (pinObjectInfo == null)
		    {
		        return true;
		    }

		    return cardInfo.GetIsPinBlocked(pinObjectInfo);
		}

		/// <summary>
		/// Each Activate needs a matching Deactivate. Attaching twice makes the handler run twice
		/// per change, and without Deactivate this view model stays subscribed to the main window
		/// context.
		/// </summary>
		public void Activate()
		{
			mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
		}

		public void Deactivate()
		{
			mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
		}

		/// <summary>
		/// Reacts to any property of the main window context, not only IsBusy. It re-checks every
		/// command and rebuilds the PIN list, whose entries carry the commands.
		/// </summary>
		private void MainWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaiseCanExecuteChanged();
			PinList = new List<PinVisualInfo>(GetPinVisualInfoList(Context, commandMapDictionary));
		}

		/// <summary>
		/// Creates and registers every command. All can-execute checks below return false while
		/// IsBusy is true, except PIN object detail navigation, which is always enabled, and the CA
		/// certificate import, which follows the global command.
		/// </summary>
		private void InitializeCommands()
		{
			ChangePinCommand = new RelayCommand(ChangePin, CanChangePin);
			ChangeQPinCommand = new RelayCommand(ChangeQPin, CanChangeQPin);
			ChangePukCommand = new RelayCommand(ChangePuk, CanChangePuk);
			ChangeIokCommand = new RelayCommand(ChangeIok, CanChangeIok);
			ChangeDokCommand = new RelayCommand(ChangeDok, CanChangeDok);
			ChangeAdminKeyCommand = new RelayCommand(ChangeAdminKey, CanChangeAdminKey);
			UnblockPinCommand = new RelayCommand(UnblockPin, CanUnblockPin);
			UnblockPukCommand = new RelayCommand(UnblockPuk, CanUnblockPuk);
			UnblockQPinCommand = new RelayCommand(UnblockQPin, CanUnblockQPin);
			UnblockDokCommand = new RelayCommand(UnblockDok, CanUnblockDok);
			UnblockIokCommand = new RelayCommand(UnblockIok, CanUnblockIok);
			InitializePinCommand = new RelayCommand(InitializePin, CanInitializePin);
			InitializePukCommand = new RelayCommand(InitializePuk, CanInitializePuk);
			InitializeQPinCommand = new RelayCommand(InitializeQPin, CanInitializeQPin);
			RemoteUnblockPinObjectCommand = new RelayCommand<PinType>(RemoteUnblockPinObject, CanRemoteUnblockPinObject);
			KeyDetailCommand = new RelayCommand<KeyInfo>(NavigateKeyDetail, CanNavigateKeyDetail);
			PinObjectDetailCommand = new RelayCommand<string>(NavigatePinObjectDetail, CanNavigatePinObjectDetail);
			ImportKeyFromFileCommand = new RelayCommand(ImportKeyFromFile, CanImportKeyFromFile);
			ImportCaCertificateFromFileCommand = new RelayCommand(ImportCaCertificateFromFile, CanImportCaCertificateFromFile);
			// Never executable: its can-execute always returns false and its action does nothing.
			NullCommand = new RelayCommand(() => { }, () => false);

			// Each command is passed to RegisterCommand under its property name, together with a
			// getter that returns the current instance.
			RegisterCommand(nameof(ChangePinCommand), () => ChangePinCommand);
			RegisterCommand(nameof(ChangeQPinCommand), () => ChangeQPinCommand);
			RegisterCommand(nameof(ChangePukCommand), () => ChangePukCommand);
			RegisterCommand(nameof(ChangeIokCommand), () => ChangeIokCommand);
			RegisterCommand(nameof(ChangeDokCommand), () => ChangeDokCommand);
			RegisterCommand(nameof(ChangeAdminKeyCommand), () => ChangeAdminKeyCommand);
			RegisterCommand(nameof(UnblockPinCommand), () => UnblockPinCommand);
			RegisterCommand(nameof(UnblockPukCommand), () => UnblockPukCommand);
			RegisterCommand(nameof(UnblockQPinCommand), () => UnblockQPinCommand);
			RegisterCommand(nameof(UnblockDokCommand), () => UnblockDokCommand);
			RegisterCommand(nameof(UnblockIokCommand), () => UnblockIokCommand);
			RegisterCommand(nameof(InitializePinCommand), () => InitializePinCommand);
			RegisterCommand(nameof(InitializePukCommand), () => InitializePukCommand);
			RegisterCommand(nameof(InitializeQPinCommand), () => InitializeQPinCommand);
			RegisterCommand(nameof(RemoteUnblockPinObjectCommand), () => RemoteUnblockPinObjectCommand);
			RegisterCommand(nameof(ImportKeyFromFileCommand), () => ImportKeyFromFileCommand);
			RegisterCommand(nameof(ImportCaCertificateFromFileCommand), () => ImportCaCertificateFromFileCommand);
			RegisterCommand(nameof(KeyDetailCommand), () => KeyDetailCommand);
			RegisterCommand(nameof(PinObjectDetailCommand), () => PinObjectDetailCommand);
			RegisterCommand(nameof(NullCommand), () => NullCommand);

			// Iok and Dok have no initialize command, so their getter returns null. AdminKey has
			// only a change command, and its unblock and initialize entries are null getters
			// rather than getters that return null.
			commandMapDictionary = new Dictionary<PinType, (Func<ICommandBase>, Func<ICommandBase>, Func<ICommandBase>)>
			{
				{ PinType.Pin, (() => ChangePinCommand, () => UnblockPinCommand, () => InitializePinCommand) },
				{ PinType.QPin, (() => ChangeQPinCommand, () => UnblockQPinCommand, () => InitializeQPinCommand) },
				{ PinType.Puk, (() => ChangePukCommand, () => UnblockPukCommand, () => InitializePukCommand) },
				{ PinType.Iok, (() => ChangeIokCommand, () => UnblockIokCommand, () => (ICommandBase)null) },
				{ PinType.Dok, (() => ChangeDokCommand, () => UnblockDokCommand, () => (ICommandBase)null) },
				{ PinType.AdminKey, (() => ChangeAdminKeyCommand, null, null) }
			};
		}

		/// <summary>
		/// Always enabled, even while busy.
		/// </summary>
		private bool CanNavigatePinObjectDetail(string navigationId)
		{
			return true;
		}

		private void NavigatePinObjectDetail(string navigationId)
		{
			// Assigns whatever FindItemByNavigationId returns as the tree selection.
			INavigationTreeViewModel item = mainWindowContext.FindItemByNavigationId(navigationId);
			mainWindowContext.TreeSelectedItem = item;
		}

		/// <summary>
		/// Enabled only when not busy and when the card actions service allows an import for the
		/// current reader and card. With no Context, both arguments reach the service as null.
		/// </summary>
		private bool CanImportKeyFromFile()
		{
			ReaderInfo readerInfo = Context?.ReaderInfo;
			CardInfo cardInfo = Context?.CardInfo;
			return !IsBusy &&
			       cardActionsService.CanImportKey(readerInfo, cardInfo);
		}

		/// <summary>
		/// As an async void command action, it catches exceptions itself, since there is no task
		/// for a caller to observe.
		/// </summary>
		private async void ImportKeyFromFile()
		{
			ReaderInfo readerInfo = Context?.ReaderInfo;
			CardInfo cardInfo = Context?.CardInfo;
			// Without both a reader and a card there is nothing to import into, so the command
			// does nothing.
			if (readerInfo == null || cardInfo == null)
			{
				return;
			}

			string fileName = string.Empty;
			try
			{
				// The file name comes first. A UserCancelledOperationException raised while
				// choosing it is only logged at debug level.
				fileName = cardActionsService.SelectFileNameForKeyImport();
				await DoImportKeyFromFile(readerInfo,
						cardInfo,
						fileName)
					.ConfigureAwait(true);
			}
			catch (UserCancelledOperationException ex)
			{
				Logger.Debug("Uživatel stornoval výběr souboru pro import klíče", ex);
			}
			catch (IOException ex)
			{
				// A read error gets a localized message that is logged and shown as an error
				// dialog over the main window.
				string message = localizationService.GetLocalizedText("Messages_Error_KeyImportReadFailed");
				Logger.Error(message, ex);
				dialogBoxService.ShowError(mainWindowContext.MainWindow, message);
			}
			catch (Exception ex)
			{
				// Any other failure goes to the card actions service together with the generic
				// import-failure text.
				string message = localizationService.GetLocalizedText("Messages_Error_KeyImportFailed");
				cardActionsService.HandleException(message, ex);
			}
		}

		/// <summary>
		/// Performs one import attempt and handles its outcomes. After a wrong password it may call
		/// itself again, so each retry asks for the PFX password anew.
		/// </summary>
		private async Task DoImportKeyFromFile(ReaderInfo readerInfo, CardInfo cardInfo, string fileName)
		{
			try
			{
				// Requested on every attempt, before the busy indicator scope is entered.
				SecureString pfxPassword = cardActionsService.GetPfxPassword();
				// The object returned by ShowBusyIndicator is disposed when this block is left, on
				// success or on exception, before any dialog below is shown.
				using (mainWindowContext.ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_KeyImport")))
				{
					// ConfigureAwait(true) resumes on the captured context, which in WPF is the UI
					// thread, so the tree refresh and the dialogs that follow run there.
					KeyInfo keyInfo = await cardActionsService.ImportKeyFromFile(readerInfo, cardInfo, fileName, pfxPassword)
						.ConfigureAwait(true);
					// The new key's navigation id is handed to RefreshTree along with the refresh
					// request.
					string navigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
					await mainWindowContext.RefreshTree(true, navigationId, false)
						.ConfigureAwait(true);
				}

				// Reached only when the import and the tree refresh both completed; the
				// confirmation is logged and shown as an information dialog.
				string message = localizationService.GetLocalizedText("Messages_Info_KeyImportSuccess");
				Logger.Debug(message);
				dialogBoxService.Show(mainWindowContext.MainWindow,
					message,
					MessageBoxButton.OK,
					MessageBoxImage.Information,
					MessageBoxResult.OK);
			}
			catch (UserCancelledOperationException ex)
			{
				Logger.Debug(ex.Message);
			}
			catch (IOException ex)
			{
				string message = localizationService.GetLocalizedText("Messages_Error_KeyImportReadFailed");
				Logger.Error(message, ex);
				dialogBoxService.ShowError(mainWindowContext.MainWindow, message);
			}
			catch (CardException ex)
			{
				// Denied access is treated as a user cancellation: it is logged and nothing is
				// shown.
				if (ex.Reason == CardExceptionReason.UserDeniedAccess)
				{
					Logger.Debug("Uživatel stornoval import klíče");
					return;
				}

				if (ex.Reason == CardExceptionReason.InvalidPassword)
				{
					// A wrong PFX password asks the user whether to try again, with Yes as the
					// default. Yes repeats the whole attempt with the same file; No ends the
					// import without a further message.
					string message = localizationService.GetLocalizedText("Messages_Question_KeyImport_InvalidPassword");
					if (dialogBoxService.Show(mainWindowContext.MainWindow,
							message,
							MessageBoxButton.YesNo,
							MessageBoxImage.Error,
							MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						await DoImportKeyFromFile(readerInfo, cardInfo, fileName)
							.ConfigureAwait(true);
					}
				}
				else if (ex.Reason == CardExceptionReason.InvalidCertificate)
				{
					// An invalid certificate gets its own format message; any other card error
					// reason gets the generic import-failure text.
					cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImport_InvalidFormat"),
						ex,
						MessageBoxImage.Error);
				}
				else
				{
					cardActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_KeyImportFailed"),
						ex,
						MessageBoxImage.Error);
				}
			}
			catch (Win32Exception ex)
			{
				// Win32 errors go to a dedicated import handler, and an ApplicationException is
				// passed on without a localized message.
				cardActionsService.HandleImportKeyFromFileException(ex);
			}
			catch (ApplicationException ex)
			{
				cardActionsService.HandleException(ex, MessageBoxImage.Error);
			}
			catch (Exception ex)
			{
				// Last resort: anything not caught above is reported with the generic
				// import-failure text.
				string message = localizationService.GetLocalizedText("Messages_Error_KeyImportFailed");

				cardActionsService.HandleException(message, ex);
			}
		}

		private bool CanNavigateKeyDetail(KeyInfo obj)
		{
			// Enabled only for a real key and only while not busy. Empty container tiles carry no
			// command at all.
			return !IsBusy && obj != null;
		}

		private void NavigateKeyDetail(KeyInfo keyInfo)
		{
			if (keyInfo == null)
			{
				return;
			}

			// Requires Context to have been set by Run. If the tree has no item for this key, the
			// selection stays unchanged.
			string navigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, Context.CardInfo);
			INavigationTreeViewModel item = mainWindowContext.FindItemByNavigationId(navigationId);
			if (item != null)
			{
				mainWindowContext.TreeSelectedItem = item;
			}
		}

		/// <summary>
		/// Chooses the PUK button wording: the unblock texts when the card has an initialized PUK,
		/// and the initialize texts when the PUK is missing or not initialized.
		/// </summary>
		private void SetCommands(CardInfo cardInfo)
		{
			PinInfo pukInfo = pinActionsService.GetPinObjectInfo(cardInfo, PinType.Puk);
			bool isPukInitialized = pukInfo != null && cardInfo.GetIsPinInitialized(pukInfo);
			UnblockPukCommandName = isPukInitialized ? localizationService.GetLocalizedText("CardDetailView_Command_UnblockPuk") : localizationService.GetLocalizedText("CardDetailView_Command_InitializePuk");
			UnblockPukCommandToolTip = isPukInitialized
				? localizationService.GetLocalizedText("CardDetailView_Command_UnblockPuk_Tooltip")
				: localizationService.GetLocalizedText("CardDetailView_Command_InitializePuk_Tooltip");
		}

		private void ImportCaCertificateFromFile()
		{
			// Execute and can-execute both use the application-wide command with Context as
			// parameter, so this button follows that command's rules.
			globalCommandHolder.ImportCaCertificateFromFileCommand.TryExecute(Context);
		}

		private bool CanImportCaCertificateFromFile()
		{
			return globalCommandHolder.ImportCaCertificateFromFileCommand.CanExecute(Context);
		}

		/// <summary>
		/// Builds one PinVisualInfo per entry of infoViewModel.Pins, in that order. For each entry,
		/// the text service receives the three command getters mapped to the PIN's type.
		/// </summary>
		public IEnumerable<PinVisualInfo> GetPinVisualInfoList(CardInfoViewModel infoViewModel, Dictionary<PinType, (Func<ICommandBase> change, Func<ICommandBase> unblock, Func<ICommandBase> initialize)> commandsDictionary)
		{
			List<PinVisualInfo> pinList = new List<PinVisualInfo>();
			foreach (PinInfoViewModel pinInfoViewModel in infoViewModel.Pins)
			{
				PinInfo pinInfo = pinInfoViewModel.PinInfo;
				// The result is not checked. For a type missing from the map the tuple keeps its
				// default, and three null getters are passed on.
				commandsDictionary.TryGetValue(pinInfo.Type, out var commands);
				PinVisualInfo visualInfo = pinTextService.GetPinVisualInfo(pinInfoViewModel, commands.change, commands.unblock, commands.initialize);
				pinList.Add(visualInfo);
			}

			return pinList;
		}

		/// <summary>
		/// Builds the key container tiles. An unknown card whose container count disagrees with
		/// keys plus free containers gets tiles made from its keys, padded with empty slots. Every
		/// other card gets one tile per reported container.
		/// </summary>
		public IEnumerable<ContainerVisualInfo> GetContainerVisualInfoList(CardInfoViewModel infoViewModel, Func<ICommandBase> keyDetailCommand)
		{
			CardInfo cardInfo = infoViewModel.CardInfo;
			// The expected total is the number of keys plus the free containers; for example, 2
			// keys and 3 free give 5. If FreeKeyContainers is null, the sum is null and the total
			// falls back to 0.
			long totalKeyContainers = (cardInfo.Keys.Count + (long?)cardInfo.FreeKeyContainers) ?? 0;
			// An unknown card whose container count matches that total still goes through the
			// container-based branch below.
			if (cardInfo.IsUnknownCard() && cardInfo.KeyContainers.Count != totalKeyContainers)
			{
				Logger.Debug("IsUnknownCard - Bypassing: CardDetailViewModel - GetContainerVisualInfoList - keyContainers.Count");
				// Orders keys by algorithm descending, then puts non-qualified keys before
				// qualified ones, since false sorts before true.
				List<KeyInfo> keyInfoList = cardInfo.Keys.OrderByDescending(k => k.Algorithm).ThenBy(o => o.IsQualified)
					.ToList();
				List<ContainerVisualInfo> result = new List<ContainerVisualInfo>();
				foreach (KeyInfo k in keyInfoList)
				{
					bool isQualified = k.IsQualified;
					// For an algorithm shown as RSA with length 2048, the title is "RSA 2048 b.".
					string title = $"{k.Algorithm} {k.Length} b.";
					string keyName = k.Name;
					// The short usage label appears only for qualified keys. The long usage text,
					// used in the tooltip, has a variant for both cases.
					string shortUsage = isQualified ? localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpec_Qualified") : String.Empty;
					string longUsage = isQualified
						? localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpecLong_Qualified")
						: localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpecLong_CommonUsage");
					// The localized tooltip format receives the key name, the title and the long
					// usage as arguments 0, 1 and 2.
					string toolTip = String.Format(
						localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_Tooltip"),
						keyName,
						title,
						longUsage);
					result.Add(new ContainerVisualInfo
					{
						Title = title,
						Algorithm = k.Algorithm,
						IsEmpty = false,
						IsQualified = isQualified,
						KeyInfo = k,
						KeyUsage = shortUsage,
						Command = keyDetailCommand.Invoke(),
						ToolTip = toolTip
					});
				}

				// Pads with free slots up to the total: a total of 5 with 2 keys adds 3 empty
				// tiles. When the total is not larger than the key count, including the fallback
				// total of 0, no slot is added.
				for (int i = 0; i < (totalKeyContainers - keyInfoList.Count); i++)
				{
					string title = string.Empty;
					string keyName = localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeyFreeSpace");
					string shortUsage = string.Empty;
					string toolTip = keyName;
					// Empty slots have neither a key nor a command, so they offer no key-detail
					// navigation.
					result.Add(new ContainerVisualInfo
					{
						Title = title,
						Algorithm = string.Empty,
						IsEmpty = true,
						IsQualified = false,
						KeyInfo = null,
						KeyUsage = shortUsage,
						Command = null,
						ToolTip = toolTip
					});
				}

				return result;
			}

			// Orders containers by algorithm descending, then non-qualified before qualified, then
			// occupied before empty.
			List<KeyContainerInfo> containerList = cardInfo.KeyContainers.OrderByDescending(k => k.Algorithm).ThenBy(o => o.Flags.HasFlag(KeyContainerFlags.Qualified))
				.ThenBy(o => o.Flags.HasFlag(KeyContainerFlags.Empty))
				.ToList();
			{
				List<ContainerVisualInfo> result = new List<ContainerVisualInfo>();
				foreach (KeyContainerInfo c in containerList)
				{
					bool isMax = c.Flags.HasFlag(KeyContainerFlags.RsaExchangeExportable);
					bool isEmpty = c.Flags.HasFlag(KeyContainerFlags.Empty);
					bool isQualified = c.Flags.HasFlag(KeyContainerFlags.Qualified);
					// "max. " is inserted only for an empty container flagged
					// RsaExchangeExportable. Such a container of length 2048 reads "<algorithm>
					// max. 2048 b.", while an occupied one reads "<algorithm> 2048 b.".
					string title = $"{c.Algorithm} {(isMax & isEmpty ? "max. " : String.Empty)}{c.Length} b.";
					// Empty containers show the free-space text. Occupied ones show the associated
					// key's name, or null when no key is associated.
					string name = isEmpty ? localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeyFreeSpace") : c.AssociatedKey?.Name;
					string shortUsage = isQualified ? localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpec_Qualified") : String.Empty;
					string longUsage = isQualified
						? localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpecLong_Qualified")
						: localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_KeySpecLong_CommonUsage");
					string toolTip = String.Format(localizationService.GetLocalizedText("CardDetailViewModel_ContainerInfo_Tooltip"), name, title, longUsage);
					// Only occupied containers get KeyDetailCommand. KeyInfo is AssociatedKey,
					// which may be null.
					result.Add(new ContainerVisualInfo
					{
						Title = title,
						Algorithm = c.Algorithm,
						IsEmpty = isEmpty,
						IsQualified = isQualified,
						KeyInfo = c.AssociatedKey,
						KeyUsage = shortUsage,
						Command = !isEmpty ? keyDetailCommand.Invoke() : null,
						ToolTip = toolTip
					});
				}

				return result;
			}
		}

		/// <summary>
		/// The parameterless checks and actions below each bind a fixed PinType to the shared
		/// checks and navigation. Each passes Context?.CardInfo, so with no Context a null card
		/// reaches the PIN actions service.
		/// </summary>
		private bool CanInitializePin()
		{
			return CanInitializePin(Context?.CardInfo, PinType.Pin);
		}

		private bool CanInitializePuk()
		{
			return CanInitializePin(Context?.CardInfo, PinType.Puk);
		}

		private bool CanInitializeQPin()
		{
			return CanInitializePin(Context?.CardInfo, PinType.QPin);
		}

		/// <summary>
		/// The initialize actions navigate without first selecting the PIN's tree item, unlike
		/// change and unblock.
		/// </summary>
		private void InitializePin()
		{
			navigationService.NavigateInitializePin(Context, PinType.Pin);
		}

		private void InitializePuk()
		{
			navigationService.NavigateInitializePin(Context, PinType.Puk);
		}

		private void InitializeQPin()
		{
			navigationService.NavigateInitializePin(Context, PinType.QPin);
		}

		/// <summary>
		/// Receives the PinType as the command parameter, so one command serves every PIN type.
		/// </summary>
		private void RemoteUnblockPinObject(PinType pinType)
		{
			navigationService.NavigateRemoteUnblockPinObject(Context, pinType);
		}

		private bool CanRemoteUnblockPinObject(PinType pinType)
		{
			return CanRemoteUnblockPinObject(Context?.CardInfo, pinType);
		}

		/// <summary>
		/// Change checks exist for all six PIN types, AdminKey included.
		/// </summary>
		private bool CanChangePin()
		{
			return CanChangePin(Context?.CardInfo, PinType.Pin);
		}

		private bool CanChangePuk()
		{
			return CanChangePin(Context?.CardInfo, PinType.Puk);
		}

		private bool CanChangeQPin()
		{
			return CanChangePin(Context?.CardInfo, PinType.QPin);
		}

		private bool CanChangeDok()
		{
			return CanChangePin(Context?.CardInfo, PinType.Dok);
		}

		private bool CanChangeIok()
		{
			return CanChangePin(Context?.CardInfo, PinType.Iok);
		}

		private bool CanChangeAdminKey()
		{
			return CanChangePin(Context?.CardInfo, PinType.AdminKey);
		}

		/// <summary>
		/// Selects the PIN object's tree item first, then opens the change view for it with the
		/// current Context.
		/// </summary>
		private void NavigateChangePinObject(PinType pinType)
		{
			SelectPinInfo(pinType);
			navigationService.NavigateChangePin(Context, pinType);
		}

		private void SelectPinInfo(PinType pinType)
		{
			// Requires Context. An empty navigation id, or an id with no matching tree item,
			// leaves the current tree selection as it is.
			CardInfo cardInfo = Context.CardInfo;
			PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			string navigationId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
			if (!String.IsNullOrEmpty(navigationId))
			{
				INavigationTreeViewModel item = mainWindowContext.FindItemByNavigationId(navigationId);
				if (item != null)
				{
					mainWindowContext.TreeSelectedItem = item;
				}
			}
		}

		private void ChangePin()
		{
			NavigateChangePinObject(PinType.Pin);
		}

		private void ChangePuk()
		{
			NavigateChangePinObject(PinType.Puk);
		}

		private void ChangeQPin()
		{
			NavigateChangePinObject(PinType.QPin);
		}

		private void ChangeDok()
		{
			NavigateChangePinObject(PinType.Dok);
		}

		private void ChangeIok()
		{
			NavigateChangePinObject(PinType.Iok);
		}

		private void ChangeAdminKey()
		{
			NavigateChangePinObject(PinType.AdminKey);
		}

		/// <summary>
		/// Unblock checks exist for Pin, Puk, QPin, Dok and Iok; AdminKey has no unblock command.
		/// </summary>
		private bool CanUnblockPin()
		{
			return CanUnblockPin(Context?.CardInfo, PinType.Pin);
		}

		private bool CanUnblockPuk()
		{
			return CanUnblockPin(Context?.CardInfo, PinType.Puk);
		}

		private bool CanUnblockQPin()
		{
			return CanUnblockPin(Context?.CardInfo, PinType.QPin);
		}

		private bool CanUnblockDok()
		{
			return CanUnblockPin(Context?.CardInfo, PinType.Dok);
		}

		private bool CanUnblockIok()
		{
			return CanUnblockPin(Context?.CardInfo, PinType.Iok);
		}

		private void UnblockPin()
		{
			NavigateUnblockPinObject(PinType.Pin);
		}

		/// <summary>
		/// Follows the same order as NavigateChangePinObject: tree selection first, then navigation
		/// to the unblock view.
		/// </summary>
		private void NavigateUnblockPinObject(PinType pinType)
		{
			SelectPinInfo(pinType);
			navigationService.NavigateUnblockPin(Context, pinType);
		}

		private void UnblockPuk()
		{
			NavigateUnblockPinObject(PinType.Puk);
		}

		private void UnblockQPin()
		{
			NavigateUnblockPinObject(PinType.QPin);
		}

		private void UnblockDok()
		{
			NavigateUnblockPinObject(PinType.Dok);
		}

		private void UnblockIok()
		{
			NavigateUnblockPinObject(PinType.Iok);
		}

		/// <summary>
		/// The public checks come in pairs. The PinType overload finds the card's PinInfo and
		/// defers to the PinInfo overload. That overload returns false while busy and otherwise
		/// asks the PIN actions service.
		/// </summary>
		public bool CanInitializePin(CardInfo cardInfo, PinType pinType)
		{
			PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			return CanInitializePin(cardInfo, pinInfo);
		}

		public bool CanInitializePin(CardInfo cardInfo, PinInfo pinInfo)
		{
			// The busy test comes first in the && expression, so the service is not consulted at
			// all while busy.
			return !IsBusy && pinActionsService.CanInitializePinObject(cardInfo, pinInfo);
		}

		public bool CanChangePin(CardInfo cardInfo, PinType pinType)
		{
			PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			return CanChangePin(cardInfo, pinInfo);
		}

		public bool CanChangePin(CardInfo cardInfo, PinInfo pinInfo)
		{
			return !IsBusy && pinActionsService.CanChangePinObject(cardInfo, pinInfo);
		}

		public bool CanUnblockPin(CardInfo cardInfo, PinType pinType)
		{
			PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			return CanUnblockPin(cardInfo, pinInfo);
		}

		public bool CanUnblockPin(CardInfo cardInfo, PinInfo pinInfo)
		{
			return !IsBusy && pinActionsService.CanUnblockPinObject(cardInfo, pinInfo);
		}

		public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinType pinType)
		{
			PinInfo pinInfo = pinActionsService.GetPinObjectInfo(cardInfo, pinType);
			return CanRemoteUnblockPinObject(cardInfo, pinInfo);
		}

		public bool CanRemoteUnblockPinObject(CardInfo cardInfo, PinInfo pinInfo)
		{
			return !IsBusy && pinActionsService.CanRemoteUnblockPinObject(cardInfo, pinInfo);
		}
	}
}
