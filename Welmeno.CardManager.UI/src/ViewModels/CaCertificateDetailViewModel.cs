/*
 * Shows the details of one CA certificate. Run takes a CaCertificateInfoViewModel from the
 * navigation context, and Refresh copies its values onto this object's bindable properties and
 * builds an X509Certificate2 from its raw bytes. Refresh then works out the extended properties
 * and a list of validation messages at the same time. It runs again whenever the context object
 * raises PropertyChanged, and also whenever the main window context does while the view is active;
 * Deactivate removes both subscriptions. Delete and export are handed to the shared global
 * commands, and show is handed to the certificate actions service.
 */
namespace Welmeno.CardManager.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading.Tasks;
	using System.Windows;

	using global::Castle.Core;
	using global::Castle.Core.Logging;
	using Castle.Extensions;

	using Welmeno.CardManager.Commands;
	using Welmeno.CardManager.Extensions;
	using Welmeno.CardManager.Security.Cryptography.X509Certificates;
	using Welmeno.CardManager.Services;

	public class CaCertificateDetailViewModel : ViewModelBase, ICaCertificateDetailViewModel, IActivateAwareViewModel, IWithTitleViewModel
	{
		private readonly IMainWindowContext mainWindowContext;
		private readonly IGlobalCommandHolder globalCommandHolder;
		private readonly IObjectMappingService objectMappingService;
		private readonly ICertificateActionsService certificateActionsService;
		private readonly ICertificateTextService certificateTextService;
		private readonly INavigationIdGeneratorService navigationIdGeneratorService;
		private readonly IDialogBoxService dialogBoxService;
		private readonly ILocalizationService localizationService;

		/// <summary>
		/// Every dependency is null-checked before it is stored. Logger starts as NullLogger so
		/// that the Warn calls in the async handlers are safe before any logger is assigned. The
		/// commands are created here so they exist before any binding reads them.
		/// </summary>
		public CaCertificateDetailViewModel(
			IMainWindowContext mainWindowContext,
			IGlobalCommandHolder globalCommandHolder,
			IObjectMappingService objectMappingService,
			ICertificateActionsService certificateActionsService,
			ICertificateTextService certificateTextService,
			INavigationIdGeneratorService navigationIdGeneratorService,
			IDialogBoxService dialogBoxService,
			ILocalizationService localizationService)
		{
			Guard.ThrowIfNull(mainWindowContext);
			Guard.ThrowIfNull(globalCommandHolder);
			Guard.ThrowIfNull(objectMappingService);
			Guard.ThrowIfNull(certificateActionsService);
			Guard.ThrowIfNull(certificateTextService);
			Guard.ThrowIfNull(navigationIdGeneratorService);
			Guard.ThrowIfNull(dialogBoxService);
			Guard.ThrowIfNull(localizationService);
			this.mainWindowContext = mainWindowContext;
			this.globalCommandHolder = globalCommandHolder;
			this.objectMappingService = objectMappingService;
			this.certificateActionsService = certificateActionsService;
			this.certificateTextService = certificateTextService;
			this.navigationIdGeneratorService = navigationIdGeneratorService;
			this.dialogBoxService = dialogBoxService;
			this.localizationService = localizationService;
			this.Logger = NullLogger.Instance;

			// The title is read once, and ViewTitle has no setter, so TitleText stays fixed for
			// the life of the instance.
			this.ViewTitle = localizationService.GetLocalizedText(@"CaCertificateDetailView_Title");

			this.InitializeCommands();
		}

		public string TitleText => this.ViewTitle;
		public string TitleImage => "CertificateImage";

		/// <summary>
		/// Assigned by Run from the navigation context. Every refresh, mapping and command check
		/// reads from this object.
		/// </summary>
		public CaCertificateInfoViewModel Context
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Setting the same logger again raises no PropertyChanged, as the Equals check returns
		/// early.
		/// </summary>
		public ILogger Logger
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// No code in this class assigns this directly, so its value comes from outside, such as
		/// the mapping call in MapProperties, which writes into this instance.
		/// </summary>
		public string SerialNumber
		{
			get;
			set
			{
				// The comparison is ordinal, so a value that differs only in letter case still
				// counts as a change and raises PropertyChanged.
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}

		}

		public string Issuer
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string Subject
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public DateTime ValidFrom
		{
			get;
			set
			{
				if (DateTime.Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public DateTime ValidTo
		{
			get;
			set
			{
				if (DateTime.Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// MapProperties builds this from the info view model's ValidFrom and ValidTo, joined by "
		/// - ".
		/// </summary>
		public string Validity
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsImportedOnCard
		{
			get;
			set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsRegisteredInWindows
		{
			get;
			set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string Fingerprint
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Rebuilt from the raw bytes on every MapProperties call. X509Certificate equality
		/// compares issuer and serial number, so a certificate rebuilt from the same bytes counts
		/// as unchanged, and the earlier instance is kept.
		/// </summary>
		private X509Certificate2 Certificate
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Read straight from the main window context with no notification of its own. Refresh,
		/// which runs on main window changes, raises can-execute again so busy changes reach the
		/// commands.
		/// </summary>
		public bool IsBusy => this.mainWindowContext.IsBusy;
		public bool IsStandardView => this.mainWindowContext.IsStandardView;

		/// <summary>
		/// Starts as an empty list. ValidateCertificate replaces the whole list rather than
		/// changing it in place.
		/// </summary>
		public List<CertificateAdditionalInfo> AdditionalInfoList
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		} = [];

		public RelayCommand ShowCertificateCommand
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public RelayCommand ExportCertificateToFileCommand
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public RelayCommand DeleteCertificateCommand
		{
			get;
			set
			{
				if (Equals(field, value))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Each command pairs an execute method with a can-execute method, and each is also
		/// registered under its property name with a getter returning the current instance.
		/// </summary>
		private void InitializeCommands()
		{
			this.ShowCertificateCommand = new RelayCommand(this.ShowCertificate, this.CanShowCertificate);
			this.ExportCertificateToFileCommand = new RelayCommand(this.ExportCertificateToFile, this.CanExportCertificateToFile);
			this.DeleteCertificateCommand = new RelayCommand(this.DeleteCertificate, this.CanDeleteCertificate);

			this.RegisterCommand(nameof(this.ShowCertificateCommand), () => this.ShowCertificateCommand);
			this.RegisterCommand(nameof(this.ExportCertificateToFileCommand), () => this.ExportCertificateToFileCommand);
			this.RegisterCommand(nameof(this.DeleteCertificateCommand), () => this.DeleteCertificateCommand);
		}

		/// <summary>
		/// Context can still be null before Run, and it is passed to the global command as it
		/// stands.
		/// </summary>
		private bool CanDeleteCertificate()
		{
			return this.globalCommandHolder.DeleteCaCertificateCommand.CanExecute(this.Context);
		}

		private void DeleteCertificate()
		{
			this.globalCommandHolder.DeleteCaCertificateCommand.TryExecute(this.Context);
		}

		private bool CanExportCertificateToFile()
		{
			return this.globalCommandHolder.ExportCaCertificateCommand.CanExecute(this.Context);
		}

		private void ExportCertificateToFile()
		{
			this.globalCommandHolder.ExportCaCertificateCommand.TryExecute(this.Context);
		}

		/// <summary>
		/// The busy check comes first. With no Context, the null-conditional passes null to the
		/// service, which decides the result.
		/// </summary>
		private bool CanShowCertificate()
		{
			return !this.IsBusy && this.certificateActionsService.CanShowCaCertificate(this.Context?.CaCertificateInfo);
		}

		private void ShowCertificate()
		{
			this.certificateActionsService.ShowCaCertificate(this.Context.CaCertificateInfo);
		}

		private async Task RefreshTree(bool readCards, string? navigationId = null)
		{
			await this.mainWindowContext.RefreshTree(readCards, navigationId).ConfigureAwait(true);
		}

		private MessageBoxResult ShowSuccess(string message)
		{
			return this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		private IBusyIndicator ShowBusyIndicator(string message)
		{
			return this.mainWindowContext.ShowBusyIndicator(message);
		}

#pragma warning disable resharper
		/// <summary>
		/// Because this is async void, nothing can await it. Every failure, including a context of
		/// the wrong type or a null context, is caught here and only logged as a warning.
		/// </summary>
		public async void Run(NavigationContext args)
#pragma warning restore resharper
		{
			try
			{
				this.Context = args.ObjectContext as CaCertificateInfoViewModel ?? throw new InvalidOperationException(@"Navigation context is null");
				// The subscription is made before the first Refresh and is removed in Deactivate.
				this.Context.PropertyChanged += this.ContextOnPropertyChanged;

				await this.Refresh().ConfigureAwait(true);
			}
			catch (Exception e)
			{
				this.Logger.Warn("Run() failed!", e);
			}
		}

		/// <summary>
		/// Any property change on the context, whatever its name, triggers a full Refresh.
		/// Exceptions are logged because an async void handler has no caller to receive them.
		/// </summary>
		private async void ContextOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (this.Context is not null)
				{
					await this.Refresh().ConfigureAwait(true);
				}
			}
			catch (Exception exception)
			{
				this.Logger.Warn(nameof(this.Refresh) + @"() failed!", exception);
			}
		}

		public string ViewTitle
		{
			get;
		}

		/// <summary>
		/// Only the main window subscription is added here; the context subscription is made in
		/// Run.
		/// </summary>
		public void Activate()
		{
			this.mainWindowContext.PropertyChanged += this.MainWindowContext_PropertyChanged;
		}

		/// <summary>
		/// Removes both handlers. The null check covers a view that is deactivated before Run has
		/// set a context.
		/// </summary>
		public void Deactivate()
		{
			this.mainWindowContext.PropertyChanged -= this.MainWindowContext_PropertyChanged;

			if (this.Context is not null)
			{
				this.Context.PropertyChanged -= this.ContextOnPropertyChanged;
			}
		}

		/// <summary>
		/// The generic mapping runs first. Issuer and Subject are then overwritten with the text
		/// service's output, so those values win over anything the mapping wrote. If the raw bytes
		/// cannot be parsed, the X509Certificate2 constructor throws, and the exception reaches the
		/// handler that called Refresh.
		/// </summary>
		private void MapProperties(CaCertificateInfoViewModel infoViewModel)
		{
			this.objectMappingService.Map<CaCertificateInfoViewModel, CaCertificateDetailViewModel>(infoViewModel, this);

			this.Certificate = new X509Certificate2(infoViewModel.RawCertificate);

			this.Validity = $@"{infoViewModel.ValidFrom} - {infoViewModel.ValidTo}";

			this.Issuer = this.certificateTextService.GetDnValuesWithoutIdentificators(infoViewModel.Issuer);

			this.Subject = this.certificateTextService.GetDnValuesWithoutIdentificators(infoViewModel.Subject);
		}

		/// <summary>
		/// Both tasks are created before the await, so they run at the same time against the same
		/// Certificate.
		/// </summary>
		private async Task Refresh()
		{
			this.MapProperties(this.Context);
			Task[] tasks =
			[
				this.FillExtendedProperties(this.Certificate, this.Context.CertificateVerificationResult),
				this.ValidateCertificate(this.Certificate, this.Context.CertificateVerificationResult)
			];
			// If either task fails, WhenAll rethrows and RaiseCanExecuteChanged is skipped.
			// ConfigureAwait(true) returns to the captured context for the can-execute update.
			await Task.WhenAll(tasks).ConfigureAwait(true);
			this.RaiseCanExecuteChanged();
		}

		private async void MainWindowContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			try
			{
				await this.Refresh().ConfigureAwait(true);
			}
			catch (Exception exception)
			{
				this.Logger.Warn(nameof(this.Refresh) + @"() failed!", exception);
			}
		}

		public string ExtendedKeyUsage
		{
			get;
			private set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsExtendedKeyUsageVisible
		{
			get;
			private set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string SubjectAltName
		{
			get;
			private set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsSubjectAltNameVisible
		{
			get;
			private set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string TemplateName
		{
			get;
			private set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsTemplateNameVisible
		{
			get;
			private set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string TrustLevel
		{
			get;
			private set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public bool IsTrustLevelVisible
		{
			get;
			private set
			{
				if (field == value)
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		public string State
		{
			get;
			private set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
				{
					return;
				}

				field = value;
				this.RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The body runs on a thread-pool thread, so these setters raise PropertyChanged from off
		/// the UI thread.
		/// </summary>
		private async Task FillExtendedProperties(X509Certificate2 cert, CertificateVerificationResult verificationResult)
		{
			await Task.Run(() =>
			{
				this.ExtendedKeyUsage = cert.GetExtendedKeyUsage();
				// The row counts as visible only when the usage text has a character other than
				// whitespace. For example, an empty string or "   " hides it.
				this.IsExtendedKeyUsageVisible = !string.IsNullOrWhiteSpace(this.ExtendedKeyUsage);
				this.State = this.certificateTextService.GetCertificateState(cert, verificationResult, false);
			}).ConfigureAwait(true);
		}

		/// <summary>
		/// Messages are collected in a local list on a worker thread and published only after the
		/// await returns to the captured context. Chain messages come first, then the typical-root
		/// check.
		/// </summary>
		private async Task ValidateCertificate(X509Certificate2 cert, CertificateVerificationResult verificationResult)
		{
			List<CertificateAdditionalInfo> results = [];
			await Task.Run(() =>
			{
				results.AddRange(this.ValidateCertificateChain(cert, verificationResult));

				if (cert.IsTypicalRootCertificate() is false)
				{
					results.Add(new CertificateAdditionalInfo
					{
						Status = CertificateInfoStatusType.Error,
						Message = this.localizationService.GetLocalizedText(@"CertificateDetailViewModel_CertificateValidation_NotATypicalCaCertificate")
					});
				}
			}).ConfigureAwait(true);

			// The old list is cleared before it is replaced. A new list is never reference-equal
			// to the old one, so PropertyChanged is always raised here.
			this.AdditionalInfoList?.Clear();
			this.AdditionalInfoList = results;
		}

		/// <summary>
		/// This is a lazy iterator that runs while AddRange enumerates it. A null or valid result
		/// yields nothing. The later checks are independent, so several messages can appear; for
		/// example, a revoked certificate that is also near expiry yields the Expired error
		/// followed by the near-expiration warning.
		/// </summary>
		private IEnumerable<CertificateAdditionalInfo> ValidateCertificateChain(X509Certificate2 cert, CertificateVerificationResult result)
		{
			if (result is null || result.IsValid)
			{
				yield break;
			}

			if (result.CertificateHasInvalidPathFlag())
			{
				yield return new CertificateAdditionalInfo
				{
					Status = CertificateInfoStatusType.Error,
					Message = this.localizationService.GetLocalizedText(@"CertificateDetailViewModel_CertificateChainValidation_InvalidPath")
				};
			}

			if (cert.Extensions.FindExtension("2.5.29.31") is not null)
			{
				if (result.CertificateHasInvalidRevocationStatusFlag())
				{
					yield return new CertificateAdditionalInfo
					{
						Status = CertificateInfoStatusType.Warning,
						Message = this.localizationService.GetLocalizedText(@"CertificateDetailViewModel_CertificateChainValidation_InvalidRevocationStatus")
					};
				}
			}

			// Revoked and time-invalid certificates both map to the same Expired message.
			if (result.CertificateIsRevoked() || result.CertificateIsTimeInvalid())
			{
				yield return new CertificateAdditionalInfo
				{
					Status = CertificateInfoStatusType.Error,
					Message = this.localizationService.GetLocalizedText(@"CertificateDetailViewModel_CertificateChainValidation_Expired")
				};
			}

			// A certificate can get this warning even when no chain error was reported above, as
			// long as the result was not null or valid.
			if (cert.IsNearByExpiration(Constants.CertificateDaysBeforeExpire))
			{
				yield return new CertificateAdditionalInfo
				{
					Status = CertificateInfoStatusType.Warning,
					Message = this.localizationService.GetLocalizedText(@"CertificateDetailViewModel_CertificateChainValidation_NearByExpiration")
				};
			}
		}
	}
}
