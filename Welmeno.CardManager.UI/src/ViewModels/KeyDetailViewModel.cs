/*
 * Backs the detail page for one key on a card. Run takes a KeyInfoViewModel from the navigation
 * argument, MapProperties copies and derives the display properties from it, and then every
 * command's availability is checked again. Nine RelayCommands wrap key and certificate actions.
 * Their Can* checks combine the shared busy flag from the main window context with rules held by
 * the key service, the certificate service and the global command holder. Activate subscribes to
 * the main window context so that any change there remaps the page and rechecks the commands, and
 * Deactivate removes that subscription. The long actions are async void handlers that run under a
 * busy indicator, catch their own exceptions, report through the services or a dialog box, and
 * then move the tree selection to a related node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// Every public property setter below raises a change notification only when the value actually
    /// changes, so repeated remapping does not cause redundant binding updates.
    /// </summary>
    public class KeyDetailViewModel : ViewModelBase, IKeyDetailViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        private readonly IMainWindowContext mainWindowContext;
        private readonly IGlobalCommandHolder globalCommandHolder;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IObjectMappingService objectMappingService;
        private readonly ICertificateActionsService certificateActionsService;
        private readonly IKeyActionsService keyActionsService;
        private readonly ICertificateTextService certificateTextService;
        private readonly IKeyTextService keyTextService;
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;
        private readonly ILocalizationService localizationService;
        private ILogger logger;
        /// <summary>
        /// The key being shown, set by Run from the navigation argument. Every Can* check and
        /// action reads it, mostly through null-conditional access.
        /// </summary>
        private KeyInfoViewModel context;
        private string viewTitle;
        private string name;
        private string algorithmGroup;
        private string algorithm;
        private string keyPurpose;
        private string keySpec;
        private string fingerprint;
        private string pinName;
        /// <summary>
        /// Nullable bit length. MapProperties turns a missing value into 0 inside the Algorithm
        /// text.
        /// </summary>
        private uint? length;
        private bool isCertificateSectionVisible;
        /// <summary>
        /// Bytes of the first certificate, or null when the key has none.
        /// </summary>
        private byte[] rawCertificate;
        private bool isContainerQualified;
        private string restriction;
        private string certificateSerialNumber;
        private string certificateValidity;
        private string certificateIssuer;
        private string certificateSubject;
        /// <summary>
        /// Both visibility flags are written only by MapProperties, from the same checks that gate
        /// the set and unset commands.
        /// </summary>
        private bool isUnsetDefaultContainerVisible;
        private bool isSetDefaultContainerVisible;
        /// <summary>
        /// First entry of the context's certificate list. It drives the certificate section and the
        /// show and import-from-Windows commands.
        /// </summary>
        private CertificateInfoViewModel certificate;
        private RelayCommand testKeyCommand;
        private RelayCommand importCertificateFromFileCommand;
        private RelayCommand deleteKeyCommand;
        private RelayCommand exportPublicKeyToFileCommand;
        private RelayCommand showCertificateFromKeyCommand;
        private RelayCommand showPinDetailCommand;
        private RelayCommand importCertificateFromWindowsCommand;
        private RelayCommand setDefaultContainerCommand;
        private RelayCommand unsetDefaultContainerCommand;

        /// <summary>
        /// Mirrors ViewTitle, which is why the ViewTitle setter also raises a TitleText
        /// notification.
        /// </summary>
        public string TitleText => ViewTitle;

        /// <summary>
        /// A constant name that never changes, so it raises no notification.
        /// </summary>
        public string TitleImage => "KeyImage";

        /// <summary>
        /// Starts as NullLogger.Instance from the constructor, so the Debug and Error calls below
        /// need no null check. The setter lets it be replaced later.
        /// </summary>
        public ILogger Logger
        {
            get { return logger; }
            set
            {
                if (Equals(logger, value))
                {
                    return;
                }
                logger = value;
                RaisePropertyChanged("Logger");
            }
        }

        /// <summary>
        /// Every dependency is checked with Guard before any field is assigned, so a missing
        /// service fails here rather than on first use. InitializeCommands runs last, after all
        /// services are stored, because the Can* delegates it wires up read them.
        /// </summary>
        public KeyDetailViewModel(IMainWindowContext mainWindowContext, IGlobalCommandHolder globalCommandHolder, IDialogBoxService dialogBoxService, IObjectMappingService objectMappingService, ICertificateActionsService certificateActionsService, IKeyActionsService keyActionsService, ICertificateTextService certificateTextService, IKeyTextService keyTextService, INavigationIdGeneratorService navigationIdGeneratorService, ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(mainWindowContext, "mainWindowContext");
            Guard.ThrowIfNull(globalCommandHolder, "globalCommandHolder");
            Guard.ThrowIfNull(dialogBoxService, "dialogBoxService");
            Guard.ThrowIfNull(objectMappingService, "objectMappingService");
            Guard.ThrowIfNull(certificateActionsService, "certificateActionsService");
            Guard.ThrowIfNull(keyActionsService, "keyActionsService");
            Guard.ThrowIfNull(certificateTextService, "certificateTextService");
            Guard.ThrowIfNull(keyTextService, "keyTextService");
            Guard.ThrowIfNull(navigationIdGeneratorService, "navigationIdGeneratorService");
            Guard.ThrowIfNull(localizationService, "localizationService");

            this.mainWindowContext = mainWindowContext;
            this.globalCommandHolder = globalCommandHolder;
            this.dialogBoxService = dialogBoxService;
            this.objectMappingService = objectMappingService;
            this.certificateActionsService = certificateActionsService;
            this.keyActionsService = keyActionsService;
            this.certificateTextService = certificateTextService;
            this.keyTextService = keyTextService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.localizationService = localizationService;

            Logger = NullLogger.Instance;

            ViewTitle = localizationService.GetLocalizedText("KeyDetailViewModel_ViewTitle");
            InitializeCommands();
        }

        /// <summary>
        /// Setting Context alone does not refresh the page. Run follows it with MapProperties and
        /// RaiseCanExecuteChanged.
        /// </summary>
        public KeyInfoViewModel Context
        {
            get { return context; }
            set
            {
                if (Equals(context, value))
                {
                    return;
                }
                context = value;
                RaisePropertyChanged("Context");
            }
        }

        public string ViewTitle
        {
            get { return viewTitle; }
            set
            {
                // Ordinal comparison treats null and empty as different, so changing null to an
                // empty string still notifies.
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                viewTitle = value;
                // TitleText is computed from ViewTitle, so bindings to it are told as well.
                RaisePropertyChanged("TitleText");
                RaisePropertyChanged("ViewTitle");
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string AlgorithmGroup
        {
            get { return algorithmGroup; }
            set
            {
                if (string.Equals(algorithmGroup, value, StringComparison.Ordinal))
                {
                    return;
                }
                algorithmGroup = value;
                RaisePropertyChanged("AlgorithmGroup");
            }
        }

        public string Algorithm
        {
            get { return algorithm; }
            set
            {
                if (string.Equals(algorithm, value, StringComparison.Ordinal))
                {
                    return;
                }
                algorithm = value;
                RaisePropertyChanged("Algorithm");
            }
        }

        public string KeyPurpose
        {
            get { return keyPurpose; }
            set
            {
                if (string.Equals(keyPurpose, value, StringComparison.Ordinal))
                {
                    return;
                }
                keyPurpose = value;
                RaisePropertyChanged("KeyPurpose");
            }
        }

        public string KeySpec
        {
            get { return keySpec; }
            set
            {
                if (string.Equals(keySpec, value, StringComparison.Ordinal))
                {
                    return;
                }
                keySpec = value;
                RaisePropertyChanged("KeySpec");
            }
        }

        public string Fingerprint
        {
            get { return fingerprint; }
            set
            {
                if (string.Equals(fingerprint, value, StringComparison.Ordinal))
                {
                    return;
                }
                fingerprint = value;
                RaisePropertyChanged("Fingerprint");
            }
        }

        public string PinName
        {
            get { return pinName; }
            set
            {
                if (string.Equals(pinName, value, StringComparison.Ordinal))
                {
                    return;
                }
                pinName = value;
                RaisePropertyChanged("PinName");
            }
        }

        public uint? Length
        {
            get { return length; }
            set
            {
                // Equals on nullable values compares contents. A value of 2048 replacing 2048 is
                // ignored, while a change from null to 0 notifies.
                if (Equals(length, value))
                {
                    return;
                }
                length = value;
                RaisePropertyChanged("Length");
            }
        }

        public bool IsCertificateSectionVisible
        {
            get { return isCertificateSectionVisible; }
            set
            {
                if (isCertificateSectionVisible == value)
                {
                    return;
                }
                isCertificateSectionVisible = value;
                RaisePropertyChanged("IsCertificateSectionVisible");
            }
        }

        public byte[] RawCertificate
        {
            get { return rawCertificate; }
            set
            {
                // Object.Equals on arrays compares references, so assigning a new array with the
                // same bytes still raises the notification.
                if (Equals(rawCertificate, value))
                {
                    return;
                }
                rawCertificate = value;
                RaisePropertyChanged("RawCertificate");
            }
        }

        public bool IsContainerQualified
        {
            get { return isContainerQualified; }
            set
            {
                if (isContainerQualified == value)
                {
                    return;
                }
                isContainerQualified = value;
                RaisePropertyChanged("IsContainerQualified");
            }
        }

        public string Restriction
        {
            get { return restriction; }
            set
            {
                if (string.Equals(restriction, value, StringComparison.Ordinal))
                {
                    return;
                }
                restriction = value;
                RaisePropertyChanged("Restriction");
            }
        }

        public string CertificateSerialNumber
        {
            get { return certificateSerialNumber; }
            set
            {
                if (string.Equals(certificateSerialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                certificateSerialNumber = value;
                RaisePropertyChanged("CertificateSerialNumber");
            }
        }

        public string CertificateValidity
        {
            get { return certificateValidity; }
            set
            {
                if (string.Equals(certificateValidity, value, StringComparison.Ordinal))
                {
                    return;
                }
                certificateValidity = value;
                RaisePropertyChanged("CertificateValidity");
            }
        }

        public string CertificateIssuer
        {
            get { return certificateIssuer; }
            set
            {
                if (string.Equals(certificateIssuer, value, StringComparison.Ordinal))
                {
                    return;
                }
                certificateIssuer = value;
                RaisePropertyChanged("CertificateIssuer");
            }
        }

        public string CertificateSubject
        {
            get { return certificateSubject; }
            set
            {
                if (string.Equals(certificateSubject, value, StringComparison.Ordinal))
                {
                    return;
                }
                certificateSubject = value;
                RaisePropertyChanged("CertificateSubject");
            }
        }

        public bool IsUnsetDefaultContainerVisible
        {
            get { return isUnsetDefaultContainerVisible; }
            // Private setter: outside code cannot force this button visibility. It follows
            // CanUnsetDefaultContainer each time MapProperties runs.
            private set
            {
                if (isUnsetDefaultContainerVisible == value)
                {
                    return;
                }
                isUnsetDefaultContainerVisible = value;

                RaisePropertyChanged("IsUnsetDefaultContainerVisible");
            }
        }

        public bool IsSetDefaultContainerVisible
        {
            get { return isSetDefaultContainerVisible; }
            // Private for the same reason; it follows CanSetDefaultContainer.
            private set
            {
                if (isSetDefaultContainerVisible == value)
                {
                    return;
                }
                isSetDefaultContainerVisible = value;

                RaisePropertyChanged("IsSetDefaultContainerVisible");
            }
        }

        /// <summary>
        /// Gets or sets a view model with certificate detail info.
        /// </summary>
        public CertificateInfoViewModel Certificate
        {
            get { return certificate; }
            set
            {
                if (Equals(certificate, value))
                {
                    return;
                }
                certificate = value;
                RaisePropertyChanged("Certificate");
            }
        }

        /// <summary>
        /// Command properties are assigned once by InitializeCommands. The public setters still
        /// notify if a caller swaps an instance.
        /// </summary>
        public RelayCommand TestKeyCommand
        {
            get { return testKeyCommand; }
            set
            {
                if (Equals(testKeyCommand, value))
                {
                    return;
                }
                testKeyCommand = value;
                RaisePropertyChanged("TestKeyCommand");
            }
        }

        public RelayCommand ImportCertificateFromFileCommand
        {
            get { return importCertificateFromFileCommand; }
            set
            {
                if (Equals(importCertificateFromFileCommand, value))
                {
                    return;
                }
                importCertificateFromFileCommand = value;
                RaisePropertyChanged("ImportCertificateFromFileCommand");
            }
        }

        public RelayCommand DeleteKeyCommand
        {
            get { return deleteKeyCommand; }
            set
            {
                if (Equals(deleteKeyCommand, value))
                {
                    return;
                }
                deleteKeyCommand = value;
                RaisePropertyChanged("DeleteKeyCommand");
            }
        }

        public RelayCommand ExportPublicKeyToFileCommand
        {
            get { return exportPublicKeyToFileCommand; }
            set
            {
                if (Equals(exportPublicKeyToFileCommand, value))
                {
                    return;
                }
                exportPublicKeyToFileCommand = value;
                RaisePropertyChanged("ExportPublicKeyToFileCommand");
            }
        }

        public RelayCommand ShowCertificateFromKeyCommand
        {
            get { return showCertificateFromKeyCommand; }
            set
            {
                if (Equals(showCertificateFromKeyCommand, value))
                {
                    return;
                }
                showCertificateFromKeyCommand = value;
                RaisePropertyChanged("ShowCertificateFromKeyCommand");
            }
        }

        public RelayCommand ShowPinDetailCommand
        {
            get { return showPinDetailCommand; }
            set
            {
                if (Equals(showPinDetailCommand, value))
                {
                    return;
                }
                showPinDetailCommand = value;
                RaisePropertyChanged("ShowPinDetailCommand");
            }
        }

        public RelayCommand ImportCertificateFromWindowsCommand
        {
            get { return importCertificateFromWindowsCommand; }
            set
            {
                if (Equals(importCertificateFromWindowsCommand, value))
                {
                    return;
                }
                importCertificateFromWindowsCommand = value;
                RaisePropertyChanged("ImportCertificateFromWindowsCommand");
            }
        }

        public RelayCommand SetDefaultContainerCommand
        {
            get { return setDefaultContainerCommand; }
            set
            {
                if (Equals(setDefaultContainerCommand, value))
                {
                    return;
                }
                setDefaultContainerCommand = value;
                RaisePropertyChanged("SetDefaultContainerCommand");
            }
        }

        public RelayCommand UnsetDefaultContainerCommand
        {
            get { return unsetDefaultContainerCommand; }
            set
            {
                if (Equals(unsetDefaultContainerCommand, value))
                {
                    return;
                }
                unsetDefaultContainerCommand = value;
                RaisePropertyChanged("UnsetDefaultContainerCommand");
            }
        }

        /// <summary>
        /// Read through from the shared main window context. This class raises no change for
        /// IsBusy, so the Can* checks that use it are re-evaluated only when RaiseCanExecuteChanged
        /// runs.
        /// </summary>
        public bool IsBusy => mainWindowContext.IsBusy;

        /// <summary>
        /// Also read through. MainWindowContext_PropertyChanged raises its notification because
        /// there is no setter here to do so.
        /// </summary>
        public bool IsStandardView => mainWindowContext.IsStandardView;

        public void Run(NavigationContext args)
        {
            // Anything other than a KeyInfoViewModel in ObjectContext, including null, becomes
            // null through the as cast and throws. The page is therefore never mapped without a
            // key.
            Context = (args.ObjectContext as KeyInfoViewModel) ?? throw new InvalidOperationException("Navigation context is null");
            MapProperties(Context);

            // The commands were created in the constructor before any Context existed. This call
            // makes bound controls ask their Can* methods again now that it does.
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called by Run and on every main window context change, so it recomputes each derived
        /// property from the info view model every time. The mapping service fills properties
        /// first, so the explicit assignments after it win for any property both of them set.
        /// </summary>
        private void MapProperties(KeyInfoViewModel infoViewModel)
        {
            objectMappingService.Map(infoViewModel, this);

            // Only the first certificate is shown. With a null or empty list, Certificate becomes
            // null, which hides the certificate section and leaves the certificate fields null.
            Certificate = infoViewModel.Certificates?.FirstOrDefault();

            // Reads Context rather than the parameter; both callers pass Context, so they are the
            // same object. A container counts as qualified only when the key's associated PIN has
            // type QualifiedSignPin; a missing key info or PIN gives false.
            IsContainerQualified = Context.KeyInfo?.AssociatedPin?.Type == PinType.QualifiedSignPin;
            IsCertificateSectionVisible = (Certificate != null);
            RawCertificate = Certificate?.RawCertificate;

            // The restriction note is a fixed literal shown only for qualified containers. All
            // other containers get an empty string.
            Restriction = IsContainerQualified ? "pro elektronické podepisování" : string.Empty;
            // For example, algorithm RSA with length 2048 gives "RSA 2048 b.". A null algorithm
            // with a null length gives " 0 b.", since both fall back to their defaults.
            Algorithm = $"{infoViewModel.Algorithm ?? string.Empty} {infoViewModel.Length.GetValueOrDefault()} b.";
            CertificateSerialNumber = Certificate?.SerialNumber;
            CertificateValidity = Certificate?.Validity;
            // Issuer and subject go through the text service even when Certificate is null, in
            // which case null is passed along.
            CertificateIssuer = certificateTextService.GetDnValuesWithoutIdentificators(Certificate?.Issuer);
            CertificateSubject = certificateTextService.GetDnValuesWithoutIdentificators(Certificate?.Subject);
            // Only an explicit true from IsQualified picks the qualified text. False, null and a
            // missing key info all pick the common one.
            KeyPurpose = infoViewModel.KeyInfo?.IsQualified == true ? localizationService.GetLocalizedText("KeyDetailViewModel_KeyInfo_KeyPurpose_Qualified") : localizationService.GetLocalizedText("KeyDetailViewModel_KeyInfo_KeyPurpose_Common");
            KeySpec = infoViewModel.KeySpec;

            PinName = infoViewModel.KeyInfo?.AssociatedPin?.Name.ToString();

            // Computed last, after everything else is mapped, from the same checks the set and
            // unset commands use, so button visibility and command availability agree.
            IsSetDefaultContainerVisible = CanSetDefaultContainer();
            IsUnsetDefaultContainerVisible = CanUnsetDefaultContainer();
        }

        /// <summary>
        /// Each Activate needs a matching Deactivate. Otherwise a second subscription would run the
        /// handler twice per change, and the context would keep this view model reachable after it
        /// leaves the screen.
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
        /// Reacts to any property change, whatever e names, by remapping everything and rechecking
        /// all commands. It expects Run to have set Context before the first change arrives.
        /// </summary>
        private void MainWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MapProperties(Context);
            RaiseCanExecuteChanged();
            RaisePropertyChanged("IsStandardView");
        }

        /// <summary>
        /// Pairs each action with its Can* check. The registrations pass getter lambdas, so each
        /// lambda returns whatever the command property holds when it is invoked, not necessarily
        /// the instance created here.
        /// </summary>
        private void InitializeCommands()
        {
            TestKeyCommand = new RelayCommand(TestKey, CanTestKey);
            ImportCertificateFromFileCommand = new RelayCommand(ImportCertificateFromFile, CanImportCertificateFromFile);
            DeleteKeyCommand = new RelayCommand(DeleteKey, CanDeleteKey);
            ExportPublicKeyToFileCommand = new RelayCommand(ExportPublicKeyToFile, CanExportPublicKeyToFile);
            ShowCertificateFromKeyCommand = new RelayCommand(ShowCertificateFromKey, CanShowCertificateFromKey);
            ImportCertificateFromWindowsCommand = new RelayCommand(ImportCertificateFromWindows, CanImportCertificateFromWindows);
            SetDefaultContainerCommand = new RelayCommand(SetDefaultContainer, CanSetDefaultContainer);
            UnsetDefaultContainerCommand = new RelayCommand(UnsetDefaultContainer, CanUnsetDefaultContainer);
            ShowPinDetailCommand = new RelayCommand(ShowPinDetail, CanShowPinDetail);

            RegisterCommand("TestKeyCommand", () => TestKeyCommand);
            RegisterCommand("ImportCertificateFromFileCommand", () => ImportCertificateFromFileCommand);
            RegisterCommand("DeleteKeyCommand", () => DeleteKeyCommand);
            RegisterCommand("ExportPublicKeyToFileCommand", () => ExportPublicKeyToFileCommand);
            RegisterCommand("ShowCertificateFromKeyCommand", () => ShowCertificateFromKeyCommand);
            RegisterCommand("ImportCertificateFromWindowsCommand", () => ImportCertificateFromWindowsCommand);
            RegisterCommand("SetDefaultContainerCommand", () => SetDefaultContainerCommand);
            RegisterCommand("UnsetDefaultContainerCommand", () => UnsetDefaultContainerCommand);
            RegisterCommand("ShowPinDetailCommand", () => ShowPinDetailCommand);
        }

        /// <summary>
        /// Enabled only when nothing is busy and the key has an associated PIN.
        /// </summary>
        private bool CanShowPinDetail()
        {
            if (IsBusy)
            {
                return false;
            }
            return Context?.KeyInfo?.AssociatedPin != null;
        }

        /// <summary>
        /// Builds the PIN's navigation ID from the PIN and the card, finds that node in the tree
        /// and selects it. When the card, the PIN or the node is missing, nothing changes.
        /// </summary>
        private void ShowPinDetail()
        {
            var cardInfo = Context?.CardInfo;
            var pinInfo = Context?.KeyInfo?.AssociatedPin;
            if (cardInfo != null && pinInfo != null)
            {
                string navId = navigationIdGeneratorService.GetPinInfoId(pinInfo, cardInfo);
                var treeNode = mainWindowContext.FindItemByNavigationId(navId);
                if (treeNode != null)
                {
                    mainWindowContext.TreeSelectedItem = treeNode;
                }
            }
        }

        /// <summary>
        /// Availability is decided by the key actions service; a null key info is passed through to
        /// it.
        /// </summary>
        private bool CanTestKey()
        {
            var keyInfo = Context?.KeyInfo;
            return !IsBusy && keyActionsService.CanTestKey(keyInfo);
        }

        /// <summary>
        /// Async void, so every exception must be caught here because none can reach a caller.
        /// Reader, key and card are captured before the first await, so a Context change during the
        /// test does not mix keys within one run.
        /// </summary>
        private async void TestKey()
        {
            var readerInfo = Context?.ReaderInfo;
            var keyInfo = Context?.KeyInfo;
            var cardInfo = Context?.CardInfo;
            try
            {
                // The busy indicator is disposed when the using block ends, including when the
                // test throws, so the success dialog appears only after that.
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_KeyTest")))
                {
                    // ConfigureAwait(true) resumes on the captured context, so the dialog and the
                    // tree selection that follow run there.
                    await keyActionsService.TestKeyAsync(readerInfo, keyInfo).ConfigureAwait(true);
                }
                // The localized template receives the key name as argument 0. A null key info
                // makes string.Format insert nothing.
                string message = string.Format(localizationService.GetLocalizedText("Messages_Info_KeyTestSuccess"), keyInfo?.Name);
                Logger.Debug(message);
                dialogBoxService.Show(mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (CardException ex)
            {
                // A LogonRequired card error ends the handler with no message and no navigation.
                if (ex.Reason == CardExceptionReason.LogonRequired)
                {
                    return;
                }
                keyActionsService.HandleException(mainWindowContext.MainWindow,
                    string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name),
                    ex, MessageBoxImage.Error);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32 and unexpected errors reselect the key node after the report. The
                // CardException and ApplicationException paths do not.
                keyActionsService.HandleException(
                    mainWindowContext.MainWindow,
                    string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name),
                    ex, MessageBoxImage.Error);
                NavigateToKey(cardInfo, keyInfo);
            }
            catch (ApplicationException ex)
            {
                // ApplicationException uses the overload without a localized prefix and passes
                // only the exception.
                keyActionsService.HandleException(
                    mainWindowContext.MainWindow,
                    ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(mainWindowContext.MainWindow,
                    string.Format(localizationService.GetLocalizedText("Messages_Error_KeyTestFailed"), keyInfo?.Name), ex);
                NavigateToKey(cardInfo, keyInfo);
            }
        }

        /// <summary>
        /// The service check needs both the reader and the key info.
        /// </summary>
        private bool CanImportCertificateFromFile()
        {
            var readerInfo = Context?.ReaderInfo;
            var keyInfo = Context?.KeyInfo;
            return !IsBusy && certificateActionsService.CanImportCertificateFromFile(readerInfo, keyInfo);
        }

        /// <summary>
        /// The file is chosen first, before the busy indicator is shown. A cancellation anywhere in
        /// the try surfaces as UserCancelledOperationException and ends quietly with a debug log.
        /// </summary>
        private async void ImportCertificateFromFile()
        {
            var readerInfo = Context?.ReaderInfo;
            var cardInfo = Context?.CardInfo;
            var keyInfo = Context?.KeyInfo;
            try
            {
                // Nejprve se uživatel rozhodne, kterou cestou bude certifikát importovat
                string fileName = certificateActionsService.SelectFileNameForCertificateImport();

                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateImport")))
                {
                    await certificateActionsService.ImportCertificateFromFileAsync(readerInfo, keyInfo, fileName).ConfigureAwait(true);
                    // The tree is refreshed inside the same busy block, so the navigation below
                    // searches the refreshed nodes.
                    await RefreshTree().ConfigureAwait(true);
                }

                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess"));
                // If the captured key info carries a certificate at this point, that certificate's
                // node is selected; otherwise the key node is.
                var certificateInfo = keyInfo?.Certificate;
                if (certificateInfo != null)
                {
                    NavigateToCertificateDetail(cardInfo, keyInfo, certificateInfo);
                }
                else
                {
                    NavigateToKey(cardInfo, keyInfo);
                }
            }
            catch (UserCancelledOperationException ex)
            {
                // Uživatel zrušil operaci - nekritické, jen informační log
                Logger.Debug("Uživatel stornoval výběr souboru pro import", ex);
                return;
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.LogonRequired)
                {
                    return;
                }
                // Card and Win32 errors go to the import-specific handler, ApplicationException
                // goes to the generic handler with an Error icon, and anything else gets the
                // localized import-failed message. No navigation follows a failure.
                certificateActionsService.HandleImportCertificateFromFileException(ex);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                certificateActionsService.HandleImportCertificateFromFileException(ex);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                string message = this.localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed");
                certificateActionsService.HandleException(message, ex);
            }
        }

        /// <summary>
        /// Logs at debug level, then shows an OK information box with the main window as owner.
        /// </summary>
        private void ShowSuccess(string message)
        {
            Logger.Debug(message);
            dialogBoxService.Show(mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Callers dispose the returned indicator through using.
        /// </summary>
        private IBusyIndicator ShowBusyIndicator(string message)
        {
            return mainWindowContext.ShowBusyIndicator(message);
        }

        /// <summary>
        /// Deletion is also blocked in the standard view, in addition to the busy state and the
        /// service's rule.
        /// </summary>
        private bool CanDeleteKey()
        {
            var keyInfo = Context?.KeyInfo;
            return !IsBusy && !IsStandardView && keyActionsService.CanDeleteKey(keyInfo);
        }

        /// <summary>
        /// Uses two try levels. The outer one catches failures of the confirmation step itself with
        /// a general error message; the inner one handles failures of the deletion and refresh.
        /// </summary>
        private async void DeleteKey()
        {
            var readerInfo = Context?.ReaderInfo;
            var cardInfo = Context?.CardInfo;
            var keyInfo = Context?.KeyInfo;
            try
            {
                // The default button is No. Any result other than Yes, such as a closed dialog,
                // abandons the delete before anything touches the card.
                var result = dialogBoxService.Show(
                    mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Question_KeyDelete"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                try
                {
                    using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_KeyDelete")))
                    {
                        await keyActionsService.DeleteKeyAsync(readerInfo, keyInfo).ConfigureAwait(true);
                        await RefreshTree().ConfigureAwait(true);
                    }

                    // After a successful delete and refresh, the card node is selected.
                    NavigateToCard(cardInfo);
                }
                catch (CardException ex)
                {
                    // Nothing is reported on LogonRequired, and the selection stays where it is.
                    if (ex.Reason == CardExceptionReason.LogonRequired)
                    {
                        return;
                    }
                    keyActionsService.HandleException(
                        mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"),
                        ex, MessageBoxImage.Error);
                    // Every other failure reports KeyDeleteFailed and reselects the key node.
                    NavigateToKey(cardInfo, keyInfo);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    keyActionsService.HandleException(
                        mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"),
                        ex, MessageBoxImage.Error);
                    NavigateToKey(cardInfo, keyInfo);
                }
                catch (Exception ex)
                {
                    keyActionsService.HandleException(
                        mainWindowContext.MainWindow,
                        localizationService.GetLocalizedText("Messages_Error_KeyDeleteFailed"), ex);
                    NavigateToKey(cardInfo, keyInfo);
                }
            }
            catch (Exception ex)
            {
                keyActionsService.HandleException(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_KeyDeleteGeneralError"), ex);
            }
        }

        /// <summary>
        /// Shared selection helper: it builds the ID, looks it up and selects it. An ID that is not
        /// in the tree leaves the current selection unchanged.
        /// </summary>
        private void NavigateToKey(CardInfo cardInfo, KeyInfo keyInfo)
        {
            string selectedKeyId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
            var treeItem = mainWindowContext.FindItemByNavigationId(selectedKeyId);
            if (treeItem != null)
            {
                mainWindowContext.TreeSelectedItem = treeItem;
            }
        }

        /// <summary>
        /// Same pattern as NavigateToKey, with an ID built from the certificate, key and card.
        /// </summary>
        private void NavigateToCertificateDetail(CardInfo cardInfo, KeyInfo keyInfo, CertificateInfo certificateInfo)
        {
            string selectedKeyId = navigationIdGeneratorService.GetCertificateInfoId(certificateInfo, keyInfo, cardInfo);
            var treeItem = mainWindowContext.FindItemByNavigationId(selectedKeyId);
            if (treeItem != null)
            {
                mainWindowContext.TreeSelectedItem = treeItem;
            }
        }

        /// <summary>
        /// Thin wrapper that awaits the main context refresh with true and resumes on the captured
        /// context.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshTree()
        {
            await mainWindowContext.RefreshTree(true).ConfigureAwait(true);
        }

        /// <summary>
        /// Same pattern again, using the card's own ID.
        /// </summary>
        private void NavigateToCard(CardInfo cardInfo)
        {
            string selectedCardId = navigationIdGeneratorService.GetCardInfoId(cardInfo);
            var treeItem = mainWindowContext.FindItemByNavigationId(selectedCardId);
            if (treeItem != null)
            {
                mainWindowContext.TreeSelectedItem = treeItem;
            }
        }

        /// <summary>
        /// Like deletion, export is unavailable in the standard view.
        /// </summary>
        private bool CanExportPublicKeyToFile()
        {
            return !IsBusy && !IsStandardView && keyActionsService.CanExportPublicKeyToFile(Context?.KeyInfo);
        }

        /// <summary>
        /// Runs without a busy indicator. The service returns the chosen file name, which is
        /// inserted into the success message. Errors are logged and shown as one localized
        /// export-failed message, except ApplicationException, which goes to the key service's
        /// handler, and cancellation or LogonRequired, which end quietly.
        /// </summary>
        private async void ExportPublicKeyToFile()
        {
            var readerInfo = Context?.ReaderInfo;
            var keyInfo = Context?.KeyInfo;
            try
            {
                // Exportuj veřejný klíč do souboru
                string fileName = await keyActionsService.ExportPublicKeyToFileAsync(readerInfo, keyInfo).ConfigureAwait(true);

                // Zobrazení zprávy o úspěchu
                string message = string.Format(localizationService.GetLocalizedText("Messages_Info_PublicKeySaved"), fileName);
                this.Logger.Debug(message);
                dialogBoxService.Show(mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (UserCancelledOperationException ex)
            {
                // Uživatel zrušil operaci - nekritické, jen informační log
                Logger.Debug("Uživatel stornoval uložení veřejného klíče do souboru", ex);
                return;
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.LogonRequired)
                {
                    return;
                }
                Logger.Error($"Chyba při exportu veřejného klíče: {ex.Message}", ex);
                dialogBoxService.ShowError(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.Error($"Chyba při exportu veřejného klíče: {ex.Message}", ex);
                dialogBoxService.ShowError(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
            catch (ApplicationException ex)
            {
                keyActionsService.HandleException(mainWindowContext.MainWindow, ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                Logger.Error($"Chyba při exportu veřejného klíče: {ex.Message}", ex);
                dialogBoxService.ShowError(mainWindowContext.MainWindow,
                    localizationService.GetLocalizedText("Messages_Error_PublicKeyExportFailed"));
            }
        }

        /// <summary>
        /// Depends on the displayed Certificate, not Context, so it becomes possible only after
        /// MapProperties has found a certificate and the service accepts it.
        /// </summary>
        private bool CanShowCertificateFromKey()
        {
            var certificateInfo = Certificate?.CertificateInfo;
            return !IsBusy && certificateActionsService.CanShowCertificate(certificateInfo);
        }

        /// <summary>
        /// In the normal flow, Certificate is set by MapProperties after Run has set Context, so
        /// Context is present when this runs.
        /// </summary>
        private void ShowCertificateFromKey()
        {
            var cardInfo = Context.CardInfo;
            var keyInfo = Context.KeyInfo;
            var certificateInfo = Certificate?.CertificateInfo;
            NavigateToCertificateDetail(cardInfo, keyInfo, certificateInfo);
        }

        /// <summary>
        /// Decided from the reader and the displayed certificate.
        /// </summary>
        private bool CanImportCertificateFromWindows()
        {
            var readerInfo = Context?.ReaderInfo;
            var certificateInfo = Certificate?.CertificateInfo;
            return !IsBusy && certificateActionsService.CanImportCertificateFromWindows(readerInfo, certificateInfo);
        }

        private async void ImportCertificateFromWindows()
        {
            var readerInfo = Context?.ReaderInfo;
            var keyInfo = Context?.KeyInfo;
            var cardInfo = Context?.CardInfo;
            var certificateInfo = Certificate?.CertificateInfo;
            try
            {
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateImport")))
                {
                    await certificateActionsService.ImportCertificateFromWindowsAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                    // The certificate's navigation ID is computed from the captured certificate,
                    // key and card, and handed to the refresh together with true.
                    string newCertificateId = navigationIdGeneratorService.GetCertificateInfoId(certificateInfo, keyInfo, cardInfo);
                    await mainWindowContext.RefreshTree(true, newCertificateId).ConfigureAwait(true);
                }
                // Unlike the file import, no explicit navigation follows the success message.
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess"));
            }
            catch (CardException ex)
            {
                if (ex.Reason == CardExceptionReason.LogonRequired)
                {
                    return;
                }
                // Card and Win32 errors share the localized import-failed message with an Error
                // icon. The general catch passes the same message without an icon argument.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex, MessageBoxImage.Error);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                certificateActionsService.HandleException(
                   localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"),
                   ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex);
            }
        }

        /// <summary>
        /// Delegates to the shared command holder with Context as the parameter. Comparing with
        /// true makes only an explicit true result enable the command.
        /// </summary>
        private bool CanSetDefaultContainer()
        {
            return true == globalCommandHolder.SetDefaultContainerCommand.CanExecute(Context);
        }

        private void SetDefaultContainer()
        {
            // Runs the holder's command for this key without inspecting the outcome. The
            // visibility flags change only on the next MapProperties run.
            globalCommandHolder.SetDefaultContainerCommand.TryExecute(Context);
        }

        private bool CanUnsetDefaultContainer()
        {
            return true == globalCommandHolder.UnsetDefaultContainerCommand.CanExecute(Context);
        }

        private void UnsetDefaultContainer()
        {
            // Same pattern as SetDefaultContainer, for the reverse action.
            globalCommandHolder.UnsetDefaultContainerCommand.TryExecute(Context);
        }
    }
}
