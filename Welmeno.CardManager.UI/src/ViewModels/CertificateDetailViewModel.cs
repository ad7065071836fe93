/*
 * Shows the details of one certificate that was chosen in the navigation tree, and runs the
 * actions offered for it. Run takes a CertificateInfoViewModel from the navigation context and
 * copies its values onto this view model. It then calls Refresh, which runs two background tasks
 * at the same time: one derives the extension rows and the state text, and the other builds the
 * list of validation messages. Six relay commands pass card and Windows-store actions to
 * certificateActionsService, and their can-execute checks read IsBusy, IsStandardView and Context.
 * Refresh runs again whenever Context raises PropertyChanged, or the main window context does
 * while this view is activated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.X509.Extension;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using Welmeno.CardManager.Services;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using Welmeno.CardManager.Extensions;

namespace Welmeno.CardManager.ViewModels
{
    /// <summary>
    /// View model behind the certificate detail view. It also supplies its own title and image, and
    /// it reacts to activation and deactivation so that it listens to the main window context only
    /// while shown.
    /// </summary>
    public class CertificateDetailViewModel : ViewModelBase, ICertificateDetailViewModel, IActivateAwareViewModel, IWithTitleViewModel
    {
        /// <summary>
        /// Shared application state used throughout this class: busy flag, standard-view flag, main
        /// window, tree refresh and busy indicator. While activated, any PropertyChanged it raises
        /// triggers a full Refresh.
        /// </summary>
        private readonly IMainWindowContext mainWindowContext;
        private readonly IDialogBoxService dialogBoxService;
        private readonly IObjectMappingService objectMappingService;
        private readonly ICertificateActionsService certificateActionsService;
        private readonly IFileDialogService fileDialogService;
        private readonly IOidTranslatorService oidTranslatorService;
        private readonly ICertificateChainVerificationService certificateChainVerificationService;
        private readonly ICertificateTextService certificateTextService;
        private readonly INavigationIdGeneratorService navigationIdGeneratorService;
        private readonly ILocalizationService localizationService;
        private readonly ICertificateService certificateService;
        /// <summary>
        /// Starts as NullLogger.Instance in the constructor, so Warn and Debug calls are safe
        /// before a real logger is injected through the Logger property.
        /// </summary>
        private ILogger logger;
        private RelayCommand showCertificateCommand;
        private RelayCommand registerCertificateCommand;
        private RelayCommand unregisterCertificateCommand;
        private RelayCommand exportCertificateToFileCommand;
        private RelayCommand deleteCertificateCommand;
        private RelayCommand importCertificateFromWindowsCommand;
        /// <summary>
        /// Source of every value shown. It is assigned in Run, and it is the object whose
        /// PropertyChanged event drives Refresh.
        /// </summary>
        private CertificateInfoViewModel context;
        private string viewTitle;
        private string serialNumber;
        private string issuer;
        private string subject;
        private DateTime validFrom;
        private DateTime validTo;
        private string validity;
        private bool isImportedOnCard;
        private bool isRegisteredInWindows;
        private string fingerprint;
        private byte[] rawCertificate;
        /// <summary>
        /// Parsed form of Context.RawCertificate, built in MapProperties. It is the input both
        /// refresh tasks read, and it is replaced on every refresh.
        /// </summary>
        private X509Certificate2 certificate;
        private string extendedKeyUsage;
        private bool isExtendedKeyUsageVisible;
        private string subjectAltName;
        private bool isSubjectAltNameVisible;
        private string objectSid;
        private bool isObjectSidVisible;
        private string templateName;
        private bool isTemplateNameVisible;
        private string trustLevel;
        private bool isTrustLevelVisible;
        private string state;
        /// <summary>
        /// Starts as an empty list so that bindings never see null before the first validation;
        /// ValidateCertificate replaces it with a new list each time.
        /// </summary>
        private List<CertificateAdditionalInfo> additionalInfoList = new List<CertificateAdditionalInfo>();

        /// <summary>
        /// Computed from ViewTitle, which is why the ViewTitle setter raises a change for TitleText
        /// as well.
        /// </summary>
        public string TitleText => ViewTitle;

        /// <summary>
        /// Constant image name, the same for every certificate shown.
        /// </summary>
        public string TitleImage => "CertificateImage";

        /// <summary>
        /// Logger pro aplikaci
        /// </summary>
        public ILogger Logger
        {
            get => logger;
            set
            {
                if (Equals(logger, value))
                    return;

                logger = value;
                RaisePropertyChanged(nameof(Logger));
            }
        }

        /// <summary>
        /// Takes every collaborator by injection and rejects a null one before any field is
        /// assigned, so a missing registration fails at construction rather than on first use.
        /// After that it installs the null logger, loads the localized title and creates the
        /// commands.
        /// </summary>
        public CertificateDetailViewModel(IMainWindowContext mainWindowContext,
            IDialogBoxService dialogBoxService,
            IObjectMappingService objectMappingService,
            ICertificateActionsService certificateActionsService,
            IFileDialogService fileDialogService,
            IOidTranslatorService oidTranslatorService,
            ICertificateChainVerificationService certificateChainVerificationService,
            ICertificateTextService certificateTextService,
            INavigationIdGeneratorService navigationIdGeneratorService,
            ILocalizationService localizationService,
            ICertificateService certificateService)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(objectMappingService, nameof(objectMappingService));
            Guard.ThrowIfNull(certificateActionsService, nameof(certificateActionsService));
            Guard.ThrowIfNull(fileDialogService, nameof(fileDialogService));
            Guard.ThrowIfNull(oidTranslatorService, nameof(oidTranslatorService));
            Guard.ThrowIfNull(certificateChainVerificationService, nameof(certificateChainVerificationService));
            Guard.ThrowIfNull(certificateTextService, nameof(certificateTextService));
            Guard.ThrowIfNull(navigationIdGeneratorService, nameof(navigationIdGeneratorService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            Guard.ThrowIfNull(certificateService, nameof(certificateService));

            this.mainWindowContext = mainWindowContext;
            this.objectMappingService = objectMappingService;
            this.dialogBoxService = dialogBoxService;
            this.objectMappingService = objectMappingService;
            this.certificateActionsService = certificateActionsService;
            this.fileDialogService = fileDialogService;
            this.oidTranslatorService = oidTranslatorService;
            this.certificateChainVerificationService = certificateChainVerificationService;
            this.certificateTextService = certificateTextService;
            this.navigationIdGeneratorService = navigationIdGeneratorService;
            this.localizationService = localizationService;
            this.certificateService = certificateService;

            // Default logger, so the catch blocks in Run and the refresh handlers can log before
            // the Logger property is set from outside.
            Logger = NullLogger.Instance;

            // Goes through the ViewTitle setter, so both ViewTitle and TitleText are raised.
            ViewTitle = localizationService.GetLocalizedText("CertificateDetailViewModel_ViewTitle");

            InitializeCommands();
        }

        /// <summary>
        /// Příkaz pro zobrazení certifikátu
        /// </summary>
        public RelayCommand ShowCertificateCommand
        {
            get => showCertificateCommand;
            set
            {
                if (Equals(showCertificateCommand, value))
                    return;

                showCertificateCommand = value;
                RaisePropertyChanged(nameof(ShowCertificateCommand));
            }
        }

        /// <summary>
        /// Příkaz pro registrace certifikátu
        /// </summary>
        public RelayCommand RegisterCertificateCommand
        {
            get => registerCertificateCommand;
            set
            {
                if (Equals(registerCertificateCommand, value))
                    return;

                registerCertificateCommand = value;
                RaisePropertyChanged(nameof(RegisterCertificateCommand));
            }
        }

        /// <summary>
        /// Příkaz odregistrace certifikátu
        /// </summary>
        public RelayCommand UnregisterCertificateCommand
        {
            get => unregisterCertificateCommand;
            set
            {
                if (Equals(unregisterCertificateCommand, value))
                    return;

                unregisterCertificateCommand = value;
                RaisePropertyChanged(nameof(UnregisterCertificateCommand));
            }
        }

        /// <summary>
        /// Příkaz exportu certifikátu do souboru
        /// </summary>
        public RelayCommand ExportCertificateToFileCommand
        {
            get => exportCertificateToFileCommand;
            set
            {
                if (Equals(exportCertificateToFileCommand, value))
                    return;

                exportCertificateToFileCommand = value;
                RaisePropertyChanged(nameof(ExportCertificateToFileCommand));
            }
        }

        /// <summary>
        /// Příkaz pro smazání certifikátu
        /// </summary>
        public RelayCommand DeleteCertificateCommand
        {
            get => deleteCertificateCommand;
            set
            {
                if (Equals(deleteCertificateCommand, value))
                    return;

                deleteCertificateCommand = value;
                RaisePropertyChanged(nameof(DeleteCertificateCommand));
            }
        }

        /// <summary>
        /// Příkaz pro import certifikátu z Windows
        /// </summary>
        public RelayCommand ImportCertificateFromWindowsCommand
        {
            get => importCertificateFromWindowsCommand;
            set
            {
                if (Equals(importCertificateFromWindowsCommand, value))
                    return;

                importCertificateFromWindowsCommand = value;
                RaisePropertyChanged(nameof(ImportCertificateFromWindowsCommand));
            }
        }

        /// <summary>
        /// Kontext certifikátu
        /// </summary>
        public CertificateInfoViewModel Context
        {
            // The static Equals check means that assigning the same instance again raises no
            // change. Only Run sets this from inside the class.
            get => context;
            set
            {
                if (Equals(context, value))
                    return;

                context = value;
                RaisePropertyChanged(nameof(Context));
            }
        }

        /// <summary>
        /// Název view modelu
        /// </summary>
        public string ViewTitle
        {
            get => viewTitle;
            set
            {
                // Ordinal comparison: text that is identical to the current title raises nothing,
                // and a difference only in case still counts as a change.
                if (string.Equals(viewTitle, value, StringComparison.Ordinal))
                    return;

                viewTitle = value;
                // TitleText is raised before ViewTitle because it reads viewTitle and would
                // otherwise show a stale value to its bindings.
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }

        /// <summary>
        /// Sériové číslo certifikátu
        /// </summary>
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                if (string.Equals(serialNumber, value, StringComparison.Ordinal))
                    return;

                serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Název vydavatele certifikátu
        /// </summary>
        public string Issuer
        {
            get => issuer;
            set
            {
                if (string.Equals(issuer, value, StringComparison.Ordinal))
                    return;

                issuer = value;
                RaisePropertyChanged(nameof(Issuer));
            }
        }

        /// <summary>
        /// Označení subjektu certifikátu
        /// </summary>
        public string Subject
        {
            get => subject;
            set
            {
                if (string.Equals(subject, value, StringComparison.Ordinal))
                    return;

                subject = value;
                RaisePropertyChanged(nameof(Subject));
            }
        }

        /// <summary>
        /// Doba od platnosti certifikátu
        /// </summary>
        public DateTime ValidFrom
        {
            get => validFrom;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs from the current
                // one only in Kind is treated as unchanged and raises nothing.
                if (DateTime.Equals(validFrom, value))
                    return;

                validFrom = value;
                RaisePropertyChanged(nameof(ValidFrom));
            }
        }

        /// <summary>
        /// Doba do platnosti certifikátu
        /// </summary>
        public DateTime ValidTo
        {
            get => validTo;
            set
            {
                if (DateTime.Equals(validTo, value))
                    return;

                validTo = value;
                RaisePropertyChanged(nameof(ValidTo));
            }
        }

        /// <summary>
        /// Text popisující doba od - platnosti certifikátu
        /// </summary>
        public string Validity
        {
            get => validity;
            set
            {
                // Filled in MapProperties from the context's ValidFrom and ValidTo. This view
                // model does not recompute it when ValidFrom or ValidTo change on their own.
                if (string.Equals(validity, value, StringComparison.Ordinal))
                    return;

                validity = value;
                RaisePropertyChanged(nameof(Validity));
            }
        }

        /// <summary>
        /// Informace o tom, zda je certifikát na kartě
        /// </summary>
        public bool IsImportedOnCard
        {
            get => isImportedOnCard;
            set
            {
                if (isImportedOnCard == value)
                    return;

                isImportedOnCard = value;
                RaisePropertyChanged(nameof(IsImportedOnCard));
            }
        }

        /// <summary>
        /// Informace o tom, zda je certifikát registrován
        /// </summary>
        public bool IsRegisteredInWindows
        {
            get => isRegisteredInWindows;
            set
            {
                if (isRegisteredInWindows == value)
                    return;

                isRegisteredInWindows = value;
                RaisePropertyChanged(nameof(IsRegisteredInWindows));
            }
        }

        /// <summary>
        /// Otisk certifikátu
        /// </summary>
        public string Fingerprint
        {
            get => fingerprint;
            set
            {
                if (string.Equals(fingerprint, value, StringComparison.Ordinal))
                    return;

                fingerprint = value;
                RaisePropertyChanged(nameof(Fingerprint));
            }
        }

        /// <summary>
        /// Surový obsah certifikátu
        /// </summary>
        public byte[] RawCertificate
        {
            get => rawCertificate;
            set
            {
                // Arrays are compared by reference here, so a new array holding the same bytes
                // still counts as a change and raises PropertyChanged.
                if (Equals(rawCertificate, value))
                    return;

                rawCertificate = value;
                RaisePropertyChanged(nameof(RawCertificate));
            }
        }

        /// <summary>
        /// Not exposed to bindings. It is read by Refresh, which passes it to
        /// FillExtendedProperties and ValidateCertificate.
        /// </summary>
        private X509Certificate2 Certificate
        {
            get => certificate;
            set
            {
                if (Equals(certificate, value))
                    return;

                certificate = value;
                RaisePropertyChanged(nameof(Certificate));
            }
        }

        /// <summary>
        /// Seznam doplňujících informací o certifikátu
        /// </summary>
        public List<CertificateAdditionalInfo> AdditionalInfoList
        {
            get => additionalInfoList;
            set
            {
                // Reference comparison: ValidateCertificate always passes a newly built list, so
                // every refresh raises a change even when the messages are the same.
                if (Equals(additionalInfoList, value))
                    return;

                additionalInfoList = value;
                RaisePropertyChanged(nameof(AdditionalInfoList));
            }
        }

        /// <summary>
        /// Informace o tom, zda je aplikace zaneprázdněna
        /// </summary>
        public bool IsBusy => mainWindowContext.IsBusy;

        /// <summary>
        /// Informace o tom, zda je aplikace ve standard view
        /// </summary>
        public bool IsStandardView => mainWindowContext.IsStandardView;

        /// <summary>
        /// Metoda inicializuje model z navigačního kontextu
        /// </summary>
        /// <param name="args"></param>
        public async void Run(NavigationContext args)
        {
            // Run is async void, so nothing above it can observe its failures. Every exception,
            // including a wrong or null navigation object, is logged here as a warning, and the
            // view is left without data.
            try
            {
                // The "as" cast yields null for any other object type, and the next line turns
                // that null into InvalidOperationException.
                var model = args.ObjectContext as CertificateInfoViewModel;
                Context = model ?? throw new InvalidOperationException("Navigation context is null");
                // Subscribed before the first refresh, so later changes on the context rerun
                // Refresh. Deactivate removes this handler.
                Context.PropertyChanged += ContextOnPropertyChanged;
                // ConfigureAwait(true) brings the continuation back to the captured
                // synchronization context, where the properties are set.
                await Refresh().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.Warn("Run() failed!", ex);
            }
        }

        /// <summary>
        /// Copies the context's matching values onto this instance through objectMappingService. It
        /// then assigns the derived values. Issuer and Subject are set after the mapping, so the
        /// texts produced by GetDnValuesWithoutIdentificators are what remain.
        /// </summary>
        private void MapProperties(CertificateInfoViewModel infoViewModel)
        {
            objectMappingService.Map(infoViewModel, this);
            // A new X509Certificate2 is built on every mapping. If the bytes cannot be parsed, the
            // constructor throws, and the exception goes to the caller's catch block.
            Certificate = new X509Certificate2(infoViewModel.RawCertificate);
            // Joins the two DateTime values in their default string format with " - " between
            // them.
            Validity = $"{infoViewModel.ValidFrom} - {infoViewModel.ValidTo}";
            Issuer = certificateTextService.GetDnValuesWithoutIdentificators(infoViewModel.Issuer);
            Subject = certificateTextService.GetDnValuesWithoutIdentificators(infoViewModel.Subject);
        }

        /// <summary>
        /// Copies the context first, on the calling thread, so that Certificate is current before
        /// the two tasks read it. Both tasks receive the verification result already held by the
        /// context; nothing is verified here. If either task throws, the await rethrows,
        /// RaiseCanExecuteChanged is skipped and the caller logs the failure.
        /// </summary>
        private async Task Refresh()
        {
            MapProperties(Context);
            // Calling each async method starts its task at once, so both are already running
            // before WhenAll is reached.
            var processors = new[]
            {
                FillExtendedProperties(Certificate, Context.CertificateVerificationResult),
                ValidateCertificate(Certificate, Context.CertificateVerificationResult)
            };

            await Task.WhenAll(processors).ConfigureAwait(true);
            
            // Runs only after both tasks have finished, so the command availability reflects the
            // data that was just refreshed.
            RaiseCanExecuteChanged();
        }

        /// <inheritdoc cref="IActivateAwareViewModel"/>
        public void Activate()
        {
            // Every property change on the main window context triggers a full Refresh, whatever
            // the property name. Deactivate removes this subscription.
            mainWindowContext.PropertyChanged += MainWindowContext_PropertyChanged;
        }

        /// <summary>
        /// Handles every property change on Context, whatever the property name. It checks Context
        /// first, and any exception from Refresh is logged as a warning instead of escaping the
        /// async void handler.
        /// </summary>
        private async void ContextOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (Context != null)
                {
                    await Refresh().ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Refresh() failed!", ex);
            }
        }

        /// <inheritdoc cref="IActivateAwareViewModel"/>
        public void Deactivate()
        {
            // Removes both subscriptions: the main-window one added by Activate and the context
            // one added by Run. It tests Context for null, because Run may have failed before
            // assigning it.
            mainWindowContext.PropertyChanged -= MainWindowContext_PropertyChanged;
            if (Context != null)
            {
                Context.PropertyChanged -= ContextOnPropertyChanged;
            }
        }

        /// <summary>
        /// Unlike ContextOnPropertyChanged, it does not test Context. Any exception from Refresh is
        /// logged as a warning.
        /// </summary>
        private async void MainWindowContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                await Refresh().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.Warn("Refresh() failed!", ex);
            }
        }

        /// <summary>
        /// Pairs each action with its can-execute check. Each command is also given to
        /// RegisterCommand together with its property name and a getter.
        /// </summary>
        private void InitializeCommands()
        {
            ShowCertificateCommand = new RelayCommand(ShowCertificate, CanShowCertificate);
            RegisterCertificateCommand = new RelayCommand(RegisterCertificate, CanRegisterCertificate);
            UnregisterCertificateCommand = new RelayCommand(UnregisterCertificate, CanUnregisterCertificate);
            ExportCertificateToFileCommand = new RelayCommand(ExportCertificateToFile, CanExportCertificateToFile);
            DeleteCertificateCommand = new RelayCommand(DeleteCertificate, CanDeleteCertificate);
            ImportCertificateFromWindowsCommand = new RelayCommand(ImportCertificateFromWindows, CanImportCertificateFromWindows);

            RegisterCommand(nameof(ShowCertificateCommand), () => ShowCertificateCommand);
            RegisterCommand(nameof(RegisterCertificateCommand), () => RegisterCertificateCommand);
            RegisterCommand(nameof(UnregisterCertificateCommand), () => UnregisterCertificateCommand);
            RegisterCommand(nameof(ExportCertificateToFileCommand), () => ExportCertificateToFileCommand);
            RegisterCommand(nameof(DeleteCertificateCommand), () => DeleteCertificateCommand);
            RegisterCommand(nameof(ImportCertificateFromWindowsCommand), () => ImportCertificateFromWindowsCommand);
        }

        private bool CanShowCertificate()
        {
            // Context?. passes nulls to the service when Run has not yet set a context, and a busy
            // application disables the command whatever the service answers.
            return !IsBusy && certificateActionsService.CanShowCertificate(Context?.CertificateInfo);
        }

        private void ShowCertificate()
        {
            // Reads Context without a null check; the command is reached only when
            // CanShowCertificate allowed it.
            certificateActionsService.ShowCertificate(Context.CertificateInfo);
        }

        private bool CanRegisterCertificate()
        {
            return !IsBusy && certificateActionsService.CanRegisterCertificate(Context?.ReaderInfo, Context?.CertificateInfo);
        }

        /// <summary>
        /// On success, refreshes the card's properties in the main window, copies the context again
        /// so the registration flags update here, and then shows the success message. The extension
        /// rows and the validation list are not recomputed by this method.
        /// </summary>
        private async void RegisterCertificate()
        {
            // Reader and certificate are read once, before the first await, so every step of the
            // operation uses the same pair.
            var readerInfo = Context.ReaderInfo;
            var certificateInfo = Context.CertificateInfo;

            try
            {
                await certificateActionsService.RegisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                await RefreshTreeCardInfo().ConfigureAwait(true);
                MapProperties(Context);
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateRegistration"));
            }
            catch (CardException ex) when (ex.Reason == CardExceptionReason.AuthenticationFailed)
            {
                // ignored
            }
            catch (CardException ex)
            {
                // The AuthenticationFailed clause above must stay before this one, because C#
                // takes the first catch that matches. That filtered case ends with no message at
                // all, while other card errors are shown with the Error icon.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Any other exception uses the HandleException overload that has no icon argument.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateRegistrationFailed"), ex);
            }
        }

        private bool CanUnregisterCertificate()
        {
            // Unlike register, unregistering also requires that the application is not in the
            // standard view.
            return !IsBusy && !IsStandardView && certificateActionsService.CanUnregisterCertificate(Context?.ReaderInfo, Context?.CertificateInfo);
        }

        private async void UnregisterCertificate()
        {
            var readerInfo = Context.ReaderInfo;
            var certificateInfo = Context.CertificateInfo;

            try
            {
                await certificateActionsService.UnregisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                await RefreshTreeCardInfo().ConfigureAwait(true);
                // Only the mapped values are copied again here, as in registration; the validation
                // list is not rebuilt by this method.
                MapProperties(Context);
                ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateUnregister"));
            }
            catch (CardException ex) when (ex.Reason == CardExceptionReason.AuthenticationFailed)
            {
            }
            catch (CardException ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateUnregisterFailed"), ex);
            }
        }

        private bool CanExportCertificateToFile()
        {
            var readerInfo = Context?.ReaderInfo;
            var certificateInfo = Context?.CertificateInfo;
            // Same null-conditional pattern as the other checks, with the reader and the
            // certificate held in locals first.
            return !IsBusy && certificateActionsService.CanExportCertificateToFile(readerInfo, certificateInfo);
        }

        /// <summary>
        /// The service returns the chosen file name, which is logged at debug level and shown in an
        /// information dialog. A user cancellation is logged only. An ApplicationException is
        /// passed to HandleException without a localized prefix, and the other failures get the
        /// save-failed text.
        /// </summary>
        private async void ExportCertificateToFile()
        {
            var readerInfo = Context.ReaderInfo;
            var certificateInfo = Context.CertificateInfo;

            try
            {
                var fileName = await certificateActionsService.ExportCertificateToFileAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                // The localized text is used as a format string with the file name as argument
                // {0}. A text with no placeholder omits the name, and a text with a stray brace
                // throws FormatException, which the last catch handles.
                var localizedText = string.Format(localizationService.GetLocalizedText("Messages_Info_CertificateSaved"), fileName);
                Logger.Debug(localizedText);
                dialogBoxService.Show(mainWindowContext.MainWindow, localizedText);
            }
            catch (UserCancelledOperationException ex)
            {
                Logger.Debug("Uživatel stornoval uložení certifikátu do souboru", ex);
            }
            catch (CardException ex) when (ex.Reason == CardExceptionReason.AuthenticationFailed)
            {
            }
            catch (CardException ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), ex, MessageBoxImage.Error);
            }
            catch (Win32Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), ex, MessageBoxImage.Error);
            }
            catch (ApplicationException ex)
            {
                certificateActionsService.HandleException(ex, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateSaveFailed"), ex);
            }
        }

        private async Task WriteTextAsync(string filePath, string text, CancellationToken cancellationToken)
        {
            var encodedText = Encoding.Unicode.GetBytes(text);

            using (var sourceStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None, 4096, true))
            {
                await sourceStream.WriteAsync(encodedText, 0, encodedText.Length, cancellationToken).ConfigureAwait(true);
            }
        }

        private bool CanDeleteCertificate()
        {
            // Deleting, like unregistering, is disabled in the standard view as well as while
            // busy.
            return !IsBusy && !IsStandardView && certificateActionsService.CanDeleteCertificate(Context?.ReaderInfo, Context?.CertificateInfo);
        }

        /// <summary>
        /// Asks for confirmation with No as the default; any answer other than Yes, including
        /// closing the dialog, returns before anything is read or changed.
        /// </summary>
        private async void DeleteCertificate()
        {
            if (dialogBoxService.Show(mainWindowContext.MainWindow, localizationService.GetLocalizedText("Messages_Question_CertificateDelete"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            var readerInfo = Context.ReaderInfo;
            var cardInfo = Context.CardInfo;
            // The key and card are captured before the delete, because the navigation id of the
            // parent key node is built from them after the certificate is gone.
            var keyInfo = Context.KeyInfo;
            var certificateInfo = Context.CertificateInfo;
            // Set only when the service call returns normally; the success message depends on it,
            // while the tree refresh below does not.
            var isDeleted = false;

            try
            {
                // Disposing the busy indicator at the end of the using block hides the indicator
                // before the success dialog appears.
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateDelete")))
                {
                    try
                    {
                        await certificateActionsService.DeleteCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                        isDeleted = true;
                    }
                    catch (CardException ex) when (ex.Reason == CardExceptionReason.AuthenticationFailed)
                    {
                        // Leaving through return still disposes the busy indicator, but it skips
                        // the tree refresh and both the error and success messages.
                        return;
                    }
                    catch (CardException ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), ex, MessageBoxImage.Error);
                    }
                    catch (Win32Exception ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), ex, MessageBoxImage.Error);
                    }
                    catch (Exception ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), ex);
                    }

                    // After any other failure the error dialog is shown and the tree is still
                    // refreshed, but the success dialog is not shown.
                    // Navigation returns to the parent key node, because this certificate may no
                    // longer exist.
                    var navigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                    // Reads the cards again and moves the tree selection to the key node
                    // identified above.
                    await RefreshTree(true, navigationId).ConfigureAwait(true);
                }

                if (isDeleted)
                {
                    // Shown outside the using block, so the busy indicator is already gone while
                    // this dialog is open.
                    ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateDelete"));
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner try: creating the busy indicator, building
                // the navigation id or refreshing the tree. All of them get the same delete-failed
                // text.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateDelete"), e);
            }
        }

        private bool CanImportCertificateFromWindows()
        {
            // Like show and export, importing is available in the standard view and is blocked
            // only while busy.
            return !IsBusy && certificateActionsService.CanImportCertificateFromWindows(Context?.ReaderInfo, Context?.CertificateInfo);
        }

        /// <summary>
        /// Same structure as DeleteCertificate, but without a confirmation question. A handled
        /// error still refreshes the tree, and AuthenticationFailed ends the operation without
        /// refreshing or showing any message.
        /// </summary>
        private async void ImportCertificateFromWindows()
        {
            var readerInfo = Context.ReaderInfo;
            var cardInfo = Context.CardInfo;
            var keyInfo = Context.KeyInfo;
            var certificateInfo = Context.CertificateInfo;
            var isImported = false;

            try
            {
                using (ShowBusyIndicator(localizationService.GetLocalizedText("ProgressIndicator_CertificateImport")))
                {
                    try
                    {
                        await certificateActionsService.ImportCertificateFromWindowsAsync(readerInfo, certificateInfo).ConfigureAwait(true);
                        // The success message further down depends on this flag alone.
                        isImported = true;
                    }
                    catch (CardException ex) when (ex.Reason == CardExceptionReason.AuthenticationFailed)
                    {
                        return;
                    }
                    catch (CardException ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex, MessageBoxImage.Error);
                    }
                    catch (Win32Exception ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex, MessageBoxImage.Error);
                    }
                    catch (Exception ex)
                    {
                        certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), ex);
                    }

                    // Same as in delete: after a handled error the tree is still reloaded, but the
                    // success message is not shown.
                    var navigationId = navigationIdGeneratorService.GetKeyInfoId(keyInfo, cardInfo);
                    await RefreshTree(true, navigationId).ConfigureAwait(true);
                }

                if (isImported)
                {
                    ShowSuccess(localizationService.GetLocalizedText("Messages_Info_CertificateImportSuccess"));
                }
            }
            catch (Exception e)
            {
                // Covers failures of the busy indicator, the navigation id or the tree refresh,
                // with the import-failed text.
                certificateActionsService.HandleException(localizationService.GetLocalizedText("Messages_Error_CertificateImportFailed"), e);
            }
        }

        /// <summary>
        /// Forwards to the main window context. A null navigationId is passed on unchanged when the
        /// caller gives none.
        /// </summary>
        private async Task RefreshTree(bool readCards, string navigationId = null)
        {
            await mainWindowContext.RefreshTree(readCards, navigationId).ConfigureAwait(true);
        }

        private async Task RefreshTreeCardInfo()
        {
            // Refreshes only the properties of the context's card in the main window, not the
            // whole tree; register and unregister use this.
            await mainWindowContext.RefreshProperties(Context.Card).ConfigureAwait(true);
        }

        private MessageBoxResult ShowSuccess(string message)
        {
            // Plain information dialog owned by the main window. The result is returned, but no
            // caller in this class reads it.
            return dialogBoxService.Show(mainWindowContext.MainWindow, message);
        }

        private IBusyIndicator ShowBusyIndicator(string message)
        {
            // Callers wrap the returned indicator in using, so it is disposed when their operation
            // block ends, including on an early return.
            return mainWindowContext.ShowBusyIndicator(message);
        }

        /// <summary>
        /// Extended key usage
        /// </summary>
        public string ExtendedKeyUsage
        {
            get => extendedKeyUsage;
            // Private setter: only FillExtendedProperties assigns it, from the certificate's
            // extended key usage text.
            private set
            {
                if (string.Equals(extendedKeyUsage, value, StringComparison.Ordinal))
                    return;

                extendedKeyUsage = value;
                RaisePropertyChanged(nameof(ExtendedKeyUsage));
            }
        }

        /// <summary>
        /// Informace o tom, že řádek ExtendedKeyUsage je viditelný, null - OID 2.5.29.37 nebyl na kartě nalezen
        /// </summary>
        public bool IsExtendedKeyUsageVisible
        {
            get => isExtendedKeyUsageVisible;
            private set
            {
                if (isExtendedKeyUsageVisible == value)
                    return;

                isExtendedKeyUsageVisible = value;
                RaisePropertyChanged(nameof(IsExtendedKeyUsageVisible));
            }
        }

        public string SubjectAltName
        {
            get => subjectAltName;
            // Assigned only in FillExtendedProperties, from
            // certificateService.GetSubjectAlternativeNames.
            private set
            {
                if (string.Equals(subjectAltName, value, StringComparison.Ordinal))
                    return;

                subjectAltName = value;
                RaisePropertyChanged(nameof(SubjectAltName));
            }
        }

        /// <summary>
        /// Informace o tom, že řádek SAN je viditelný, null - OID 2.5.29.17 nebyl na kartě nalezen
        /// </summary>
        public bool IsSubjectAltNameVisible
        {
            get => isSubjectAltNameVisible;
            private set
            {
                if (isSubjectAltNameVisible == value)
                    return;

                isSubjectAltNameVisible = value;
                RaisePropertyChanged(nameof(IsSubjectAltNameVisible));
            }
        }

        /// <summary>
        /// ObjectSid
        /// </summary>
        public string ObjectSid
        {
            get => objectSid;
            private set
            {
                if (string.Equals(objectSid, value, StringComparison.Ordinal))
                    return;

                objectSid = value;
                RaisePropertyChanged(nameof(ObjectSid));
            }
        }

        /// <summary>
        /// Informace o tom, že řádek ObjectSid je viditelný, null - rozšíření s OID 1.3.6.1.4.1.311.25.2 nebylo nalezeno
        /// </summary>
        public bool IsObjectSidVisible
        {
            get => isObjectSidVisible;
            private set
            {
                if (isObjectSidVisible == value)
                    return;

                isObjectSidVisible = value;
                RaisePropertyChanged(nameof(IsObjectSidVisible));
            }
        }

        /// <summary>
        /// TemplateName
        /// </summary>
        public string TemplateName
        {
            get => templateName;
            private set
            {
                if (string.Equals(templateName, value, StringComparison.Ordinal))
                    return;

                templateName = value;
                RaisePropertyChanged(nameof(TemplateName));
            }
        }

        /// <summary>
        /// Informace o tom, že řádek TemplateName je viditelný, null - rozšíření s OID 1.3.6.1.4.1.311.20.2.2 nebylo nalezeno
        /// </summary>
        public bool IsTemplateNameVisible
        {
            get => isTemplateNameVisible;
            private set
            {
                if (isTemplateNameVisible == value)
                    return;

                isTemplateNameVisible = value;
                RaisePropertyChanged(nameof(IsTemplateNameVisible));
            }
        }

        /// <summary>
        /// Úroveň důvěry certifikátu
        /// </summary>
        public string TrustLevel
        {
            get => trustLevel;
            private set
            {
                if (string.Equals(trustLevel, value, StringComparison.Ordinal))
                    return;

                trustLevel = value;
                RaisePropertyChanged(nameof(TrustLevel));
            }
        }

        /// <summary>
        /// Informace o tom, že řádek TrustLevel je viditelný, null - rozšíření s OID 0.4.0.1862.1.1 a 0.4.0.1862.1.4 nebylo nalezeno
        /// </summary>
        public bool IsTrustLevelVisible
        {
            get => isTrustLevelVisible;
            private set
            {
                if (isTrustLevelVisible == value)
                    return;

                isTrustLevelVisible = value;
                RaisePropertyChanged(nameof(IsTrustLevelVisible));
            }
        }

        /// <summary>
        /// Stav certifikátu
        /// </summary>
        public string State
        {
            get => state;
            private set
            {
                if (string.Equals(state, value, StringComparison.Ordinal))
                    return;

                state = value;
                RaisePropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// All six rows and State are computed inside one Task.Run on a pool thread. Each text row
        /// is paired with a flag that is true only when its text has a non-whitespace character, so
        /// a missing extension and an empty value both hide the row.
        /// </summary>
        private async Task FillExtendedProperties(X509Certificate2 cert, CertificateVerificationResult verificationResult)
        {
            await Task.Run(() =>
            {
                // GetTrustLevel returns an empty string when no matching statement is found, which
                // makes the visibility flag false.
                TrustLevel = GetTrustLevel(cert);
                IsTrustLevelVisible = !string.IsNullOrWhiteSpace(TrustLevel);

                ExtendedKeyUsage = cert.GetExtendedKeyUsage();
                IsExtendedKeyUsageVisible = !string.IsNullOrWhiteSpace(ExtendedKeyUsage);

                SubjectAltName = certificateService.GetSubjectAlternativeNames(cert);
                IsSubjectAltNameVisible = !string.IsNullOrWhiteSpace(SubjectAltName);

                ObjectSid = cert.GetObjectSid();
                IsObjectSidVisible = !string.IsNullOrWhiteSpace(ObjectSid);

                var kvp = cert.GetTemplateName();
                // A null or empty template name becomes string.Empty without calling the
                // translator, and the row is hidden. Otherwise the friendly name is shown, and the
                // row is also hidden if the translator returns only whitespace.
                TemplateName = string.IsNullOrEmpty(kvp) ? string.Empty : oidTranslatorService.ToFriendlyName(kvp);
                IsTemplateNameVisible = !string.IsNullOrWhiteSpace(TemplateName);

                // Uses the verification result stored in the context, the same one that
                // ValidateCertificate receives.
                State = certificateTextService.GetCertificateState(cert, verificationResult, false);

            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Builds the whole message list on a pool thread, then after the await clears the old list
        /// and assigns the new one. Chain messages always come before registration messages.
        /// </summary>
        private async Task ValidateCertificate(X509Certificate2 cert, CertificateVerificationResult verificationResult)
        {
            var results = new List<CertificateAdditionalInfo>();

            await Task.Run(() =>
            {
                // Both methods are lazy iterators. AddRange enumerates them here on the pool
                // thread, and that is when the Context flags are read.
                results.AddRange(ValidateCertificateChain(cert, verificationResult));
                results.AddRange(ValidateCertificateRegistration(cert));
            }).ConfigureAwait(true);

            // Clearing empties the old list in place, so anything still holding that instance sees
            // it empty; the assignment then raises the change for the new list.
            AdditionalInfoList?.Clear();
            AdditionalInfoList = results;
        }

        private async Task<CertificateVerificationResult> GetCertificateChainStatus(X509Certificate2 cert)
        {
            return await Task.Run(() =>
            {
                return certificateChainVerificationService.Verify(cert);
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// A null result, or one that is valid, yields nothing, so the near-expiration warning is
        /// reached only when verification did not succeed. After that, each check is independent.
        /// For example, a revoked certificate with an invalid path yields two Error messages, and
        /// it may add one or both warnings as well.
        /// </summary>
        private IEnumerable<CertificateAdditionalInfo> ValidateCertificateChain(X509Certificate2 cert, CertificateVerificationResult result)
        {
            if (result == null || result.IsValid)
                yield break;

            if (result.CertificateHasInvalidPathFlag())
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Error,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateChainValidation_InvalidPath")
                };
            }

            // The revocation warning also depends on the certificate carrying an extension with
            // this OID; without that extension, an invalid revocation flag produces no message.
            if (cert.Extensions.FindExtension("2.5.29.31") != null
                && result.CertificateHasInvalidRevocationStatusFlag())
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Warning,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateChainValidation_InvalidRevocationStatus")
                };
            }

            // Both a revoked status and a time-invalid status produce the same message, the one
            // whose key ends in Expired.
            if (result.CertificateIsRevoked() || result.CertificateIsTimeInvalid())
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Error,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateChainValidation_Expired")
                };
            }

            // Uses the shared day threshold from Constants, passed to the IsNearByExpiration
            // extension method.
            if (cert.IsNearByExpiration(Constants.CertificateDaysBeforeExpire))
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Warning,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateChainValidation_NearByExpiration")
                };
            }
        }

        /// <summary>
        /// Checks the three flags on the context, not the certificate itself. Present in Windows
        /// but not on the card gives a NotOnCard error. On the card but not registered gives a
        /// NotRegisteredInSystem error. Registered outside the standard view gives an Info message.
        /// A certificate that is on the card and registered, in the standard view, yields nothing.
        /// </summary>
        private IEnumerable<CertificateAdditionalInfo> ValidateCertificateRegistration(X509Certificate2 cert)
        {
            if (Context.IsPresentInWindows && !Context.IsImportedOnCard)
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Error,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateRegistrationValidation_NotOnCard")
                };
            }

            if (!Context.IsRegisteredInWindows && Context.IsImportedOnCard)
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Error,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateRegistrationValidation_NotRegisteredInSystem")
                };
            }

            if (!IsStandardView && Context.IsRegisteredInWindows)
            {
                yield return new CertificateAdditionalInfo
                {
                    Status = CertificateInfoStatusType.Info,
                    Message = localizationService.GetLocalizedText("CertificateDetailViewModel_CertificateRegistrationValidation_RegisteredInSystem")
                };
            }
        }

        /// <summary>
        /// Looks up the extension with this OID, wraps its raw bytes in a DerOctetString and
        /// decodes them with BouncyCastle's X509ExtensionUtilities. Only a top-level DerSequence is
        /// inspected: each element is read as a QCStatement, and each of the two statement ids adds
        /// one localized line. A missing extension, a different ASN.1 type or no matching statement
        /// gives an empty string. A malformed element throws from GetInstance, and Refresh's caller
        /// logs that.
        /// </summary>
        private string GetTrustLevel(X509Certificate2 cert)
        {
            var result = new StringBuilder();
            X509Extension ext = cert.Extensions.FindExtension("1.3.6.1.5.5.7.1.3");
            if (ext != null)
            {
                var obj = X509ExtensionUtilities.FromExtensionValue(new DerOctetString(ext.RawData));
                if (obj is DerSequence asn1Objects)
                {
                    foreach (var statement in asn1Objects)
                    {
                        var statementId = QCStatement.GetInstance(statement);

                        // Ordinal string comparison of the dotted OID text, so the id must match
                        // exactly.
                        if (statementId.StatementId.Id.Equals("0.4.0.1862.1.1"))
                            result.AppendLine(localizationService.GetLocalizedText("CertificateDetailViewModel_CertInfo_TrustLevel_EIDAS"));

                        if (statementId.StatementId.Id.Equals("0.4.0.1862.1.4"))
                            result.AppendLine(localizationService.GetLocalizedText("CertificateDetailViewModel_CertInfo_TrustLevel_QSCD"));
                    }
                }
            }

            // Trim removes the line break left by the last AppendLine. With one match the result
            // is a single line; with both statements it is two lines separated by one line break.
            return result.ToString().Trim();
        }
    }
}
