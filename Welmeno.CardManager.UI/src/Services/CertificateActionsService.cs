/*
 * Runs the user-facing certificate actions on a smart card: importing a certificate from a file or
 * from the Windows store into a card key, deleting user and CA certificates, exporting them to
 * .cer files, showing them in the system certificate dialog, and registering or unregistering them
 * in Windows. Each card action reads the main window handle on the calling thread first. It then
 * gets a card service from the provider inside Task.Run and disposes it before the task ends, so
 * blocking card calls stay off the UI thread. The Can* methods are the conditions that gate each
 * action. The Handle* methods log an exception and show it in a message box over the main window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Extensions;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
	/// <summary>
	/// Provides methods to use certificates.
	/// </summary>
	[LoggingAspect]
	public class CertificateActionsService : ICertificateActionsService
	{
		/// <summary>
		/// Instance of <see cref="ICardServiceProvider"/>.
		/// </summary>
		private readonly ICardServiceProvider cardServiceProvider;
		/// <summary>
		/// Instance of <see cref="IMainWindowContext"/>.
		/// </summary>
		private readonly IMainWindowContext mainWindowContext;
		/// <summary>
		/// Instance of <see cref="IFileDialogService"/>
		/// </summary>
		private readonly IFileDialogService fileDialogService;
		/// <summary>
		/// Instance of <see cref="IFileService"/>
		/// </summary>
		private readonly IFileService fileService;
		/// <summary>
		/// Instance of <see cref="ICertificateTextService"/>
		/// </summary>
		private readonly ICertificateTextService certificateTextService;
		/// <summary>
		/// Instance of <see cref="IDialogBoxService"/>
		/// </summary>
		private readonly IDialogBoxService dialogBoxService;
		/// <summary>
		/// Instance of <see cref="IPinActionsService"/>
		/// </summary>
		private readonly IPinActionsService pinActionsService;

		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		public global::Castle.Core.Logging.ILogger Logger { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="cardServiceProvider">Instance of <see cref="ICardServiceProvider"/>.</param>
		/// <param name="mainWindowContext">Instance of <see cref="IMainWindowContext"/>.</param>
		/// <param name="fileDialogService">Instance of <see cref="IFileDialogService"/></param>
		/// <param name="fileService">Instance of <see cref="IFileService"/></param>
		/// <param name="certificateTextService">Instance of <see cref="ICertificateTextService"/></param>
		/// <param name="dialogBoxService">Instance of <see cref="IDialogBoxService"/></param>
		/// <param name="pinActionsService">Instance of <see cref="IPinActionsService"/></param>
		public CertificateActionsService(ICardServiceProvider cardServiceProvider, IMainWindowContext mainWindowContext, IFileDialogService fileDialogService, IFileService fileService, ICertificateTextService certificateTextService, IDialogBoxService dialogBoxService, IPinActionsService pinActionsService)
		{
			// Every dependency is required, and the constructor throws on the first null one
			// before any field is assigned.
			Guard.ThrowIfNull(cardServiceProvider, nameof(cardServiceProvider));
			Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
			Guard.ThrowIfNull(fileDialogService, nameof(fileDialogService));
			Guard.ThrowIfNull(fileService, nameof(fileService));
			Guard.ThrowIfNull(certificateTextService, nameof(certificateTextService));
			Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
			Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));

			this.cardServiceProvider = cardServiceProvider;
			this.mainWindowContext = mainWindowContext;
			this.fileDialogService = fileDialogService;
			this.fileService = fileService;
			this.certificateTextService = certificateTextService;
			this.dialogBoxService = dialogBoxService;
			this.pinActionsService = pinActionsService;
			// Starting with the null logger lets every Logger call work even when nothing assigns
			// the property later.
			Logger = global::Castle.Core.Logging.NullLogger.Instance;
		}

		/// <inheritdoc />
		public bool CanImportCertificateFromFile(ReaderInfo readerInfo, KeyInfo keyInfo)
		{
			// Import is allowed when the key has no certificate yet or its certificate is not on
			// the card. For example, a key whose certificate has IsImportedOnCard true gives
			// false.
			return (readerInfo != null) && (keyInfo != null) && ((keyInfo.Certificate == null) || (keyInfo.Certificate.IsImportedOnCard == false));
		}

		/// <inheritdoc />
		[return: SkipLogging]
		public async Task<string> ImportCertificateFromFileAsync(ReaderInfo readerInfo, KeyInfo keyInfo, string fileName)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
			Guard.ThrowIfNullOrEmpty(fileName, nameof(fileName));

			// The registration state is read before the card import, so the unregister step below
			// follows the state as it was before importing.
			var isRegisteredInWindows = keyInfo.Certificate?.IsRegisteredInWindows ?? false;
			// The handle is read here on the calling thread and passed into the card call that
			// runs in the background task.
			var hWnd = mainWindowContext.MainWindowHandle;
			// The file is read before the card is touched, so a read failure propagates without
			// any card work.
			var data = await fileService.ReadFileAsync(fileName, CancellationToken.None).ConfigureAwait(false);
			await Task.Run(() =>
			{
				using (var cardService = cardServiceProvider.GetCardService(readerInfo))
				{
					cardService.ImportCertificate(keyInfo, data, hWnd, null);
				}
				// The task finishes only after WaitForDialogClose returns, so the registration
				// step below starts after it.
				mainWindowContext.WaitForDialogClose();
			}).ConfigureAwait(false);
			// Card errors from the import above propagate unwrapped. Only a failure in
			// re-registration is wrapped, in an ApplicationException whose message says the
			// certificate is on the chip but not registered in the operating system, so some
			// applications cannot use it.
			try
			{
				// A certificate that was registered before the import is unregistered first and
				// then registered again.
				if (isRegisteredInWindows)
				{
					await UnregisterCertificateAsync(readerInfo, keyInfo.Certificate).ConfigureAwait(false);
				}
				await RegisterCertificateAsync(readerInfo, keyInfo.Certificate).ConfigureAwait(false);
			}
			catch (Exception exc)
			{
				this.Logger.Error(exc.Message);
				throw new ApplicationException("Certifikát byl úspěšně importován do čipu karty, ale nepodařilo se jej registrovat do operačního systému. Některé aplikace nebudou schopny certifikát použít.", exc);
			}
			Logger.Info($"Import certifikátu ze souboru {fileName} ke klíči {keyInfo?.Name} úspěšně dokončen");
			// The caller gets back the same file name it passed in, after the import and
			// registration have succeeded.
			return fileName;
		}

		/// <inheritdoc />
		public string SelectFileNameForCertificateImport()
		{
			// The filter offers .cer and .crt files, with an option for all files.
			var result = fileDialogService.ShowOpenFileDialog("X.509 Certificate (*.cer;*.crt)|*.cer;*.crt|All files (*.*)|*.*");

			// A null result and a dialog the user closed without choosing are both turned into
			// UserCancelledOperationException, so callers never receive an empty name.
			if ((result == null) || !result.UserSelected)
				throw new UserCancelledOperationException("Uživatel stornoval výběr souboru pro import");

			return result.FileName;
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleImportCertificateFromFileException(CardException exc)
		{
			string message;
			// A user cancel is only logged at debug level and shows no box. Two reasons get a
			// specific Czech explanation; any other reason shows the exception message and the
			// reason value.
			switch (exc.Reason)
			{
				case CardExceptionReason.UserCancelledOperation:
					Logger.Debug("Uživatel stornoval import certifikátu");
					return;
				case CardExceptionReason.CertificateNotMatchKey:
					message = "Importovaný certifikát neodpovídá klíči v čipu karty. Ke klíči na kartě je třeba importovat jiný certifikát.";
					break;
				case CardExceptionReason.IncorrectDataFormat:
					message = "Nesprávný formát dat. Importovaná data nemají strukturu certifikátu. Ujistěte se, že pro import používáte soubor s certifikátem.";
					break;
				default:
					message = string.Format("Import certifikátu se nezdařil. Chyba: {0}, {1}", exc.Message, exc.Reason);
					break;
			}
			Logger.Error(message, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleImportCertificateFromFileException(Win32Exception exc)
		{
			// The Win32 error code is put into the message next to the exception text.
			var message = string.Format("Import certifikátu se nezdařil. Chyba: {0}, {1}", exc.Message, exc.ErrorCode);
			Logger.Error(message, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleException(string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
		{
			// The message is the prefix, then the Czech word for error, then the exception message
			// and its error code, separated as "{prefix} Chyba: {message}, {code}".
			var message = string.Format("{0} Chyba: {1}, {2}", messagePrefix, exc.Message, exc.ErrorCode);
			Logger.Error(message, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message, MessageBoxButton.OK, messageBoxImage);
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleException(string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
		{
			// Same layout as the Win32 overload, but with the card exception's reason in place of
			// an error code.
			var message = string.Format("{0} Chyba: {1}, {2}", messagePrefix, exc.Message, exc.Reason);
			Logger.Error(message, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, message, MessageBoxButton.OK, messageBoxImage);
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleException(ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
		{
			// The exception's own message is shown unchanged, which suits the ApplicationException
			// messages this class writes for users.
			Logger.Error(exc.Message, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, exc.Message, MessageBoxButton.OK, messageBoxImage);
		}

		/// <inheritdoc />
		[SkipLogging]
		public void HandleException(string messagePrefix, Exception exc)
		{
			// Only the prefix is shown to the user; the exception details go to the log alone.
			Logger.Error(messagePrefix, exc);
			this.dialogBoxService.Show(this.mainWindowContext.MainWindow, messagePrefix, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <inheritdoc />
		public bool CanDeleteCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			// Deletion is allowed when the certificate is on the card, registered in Windows, or
			// both.
			return (readerInfo != null) && (certificateInfo != null) && (certificateInfo.IsImportedOnCard || certificateInfo.IsRegisteredInWindows);
		}

		/// <inheritdoc />
		public async Task DeleteCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			try
			{
				// nejprve získáme info o tom, zda je certifikát registrován v systému. Pokud ano, po smazání tak uděláme taky
				var isRegisteredInWindows = certificateInfo.IsRegisteredInWindows;

				// The card is touched only when the certificate is on it; a certificate that is
				// only registered in Windows is just unregistered.
				if (certificateInfo.IsImportedOnCard)
				{
					var hWnd = mainWindowContext.MainWindowHandle;
					await Task.Run(() =>
					{
						using (var cardService = cardServiceProvider.GetCardService(readerInfo))
						{
							cardService.DeleteCertificate(certificateInfo, hWnd, null);
						}
						mainWindowContext.WaitForDialogClose();
					}).ConfigureAwait(false);
				}

				if (isRegisteredInWindows)
				{
					try
					{
						// A failure to unregister is logged and swallowed, so a certificate
						// already removed from the card still counts as deleted.
						await UnregisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(false);
					}
					catch (Exception exc)
					{
						this.Logger.Error(exc.Message);
					}
				}
				Logger.Info("Smazání certifikátu úspěšně dokončeno");
			}
			catch (FileNotFoundException exc)
			{
				// These three exception types are logged and rethrown unchanged; other types
				// propagate without being logged here.
				Logger.Error(exc.Message);
				throw;
			}
			catch (CardException exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
			catch (Win32Exception exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
		}

		/// <inheritdoc />
		public bool CanDeleteCaCertificate(ReaderInfo readerInfo, CaCertificateInfo certificateInfo)
		{
			// There is no state check beyond both arguments being present.
			return (readerInfo != null) && (certificateInfo != null);
		}

		/// <inheritdoc />
		public async Task DeleteCaCertificateAsync(ReaderInfo readerInfo, CaCertificateInfo certificateInfo, PinInfo pinInfo, SecureString password = null)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			try
			{
				var hWnd = mainWindowContext.MainWindowHandle;
				// Verifying the PIN and deleting the CA certificate both run inside one minidriver
				// transaction opened on the same card service.
				await Task.Run(() =>
				{
					using (var cardService = cardServiceProvider.GetCardService(readerInfo))
					using (var transaction = cardService.CreateMinidriverTransaction())
					{
						byte[] passwordBuffer = null;
						// With no password, null is passed to VerifyPin in place of a byte buffer.
						if (password != null)
						{
							passwordBuffer = GetSecureStringAsBytes(password);
						}
						int remainingRetries;
						var verifyStatus = cardService.VerifyPin(transaction, pinInfo, passwordBuffer, out remainingRetries, hWnd);
						// The deletion runs only if this validation returns without throwing.
						pinActionsService.ValidatePinVerifyResult(verifyStatus, remainingRetries, pinInfo.Type);
						cardService.DeleteCaCertificate(transaction, certificateInfo);
					}
					mainWindowContext.WaitForDialogClose();
				}).ConfigureAwait(false);

				Logger.Info("Smazání certifikátu úspěšně dokončeno");
			}
			catch (FileNotFoundException exc)
			{
				// The same log-and-rethrow handling as DeleteCertificateAsync.
				Logger.Error(exc.Message);
				throw;
			}
			catch (CardException exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
			catch (Win32Exception exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
		}

		/// <inheritdoc />
		public bool CanExportCaCertificateToFile(ReaderInfo readerInfo, CaCertificateInfo certificateInfo)
		{
			// Export needs the raw certificate bytes already loaded. The export method checks the
			// same condition again and throws InvalidOperationException when it fails.
			return (readerInfo != null) && (certificateInfo != null) && (certificateInfo.RawCertificate != null);
		}

		/// <inheritdoc />
		[return: SkipLogging]
		public async Task<string> ExportCaCertificateToFileAsync(ReaderInfo readerInfo, CaCertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			if (certificateInfo.RawCertificate == null)
				throw new InvalidOperationException("Certificate data not found");

			// The delegate picks the CA export call on the card; the shared core method handles
			// the dialog and the file write.
			return await ExportCertificateToFileCoreAsync(readerInfo, certificateInfo.Subject, (cardService) => cardService.ExportCaCertificate(certificateInfo)).ConfigureAwait(false);
		}

		/// <inheritdoc />
		public bool CanExportCertificateToFile(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			return (readerInfo != null) && (certificateInfo != null) && (certificateInfo.RawCertificate != null);
		}

		/// <inheritdoc />
		[return: SkipLogging]
		public async Task<string> ExportCertificateToFileAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			if (certificateInfo.RawCertificate == null)
				throw new InvalidOperationException("Certificate data not found");

			// Same flow as the CA export, but the delegate calls the card's user certificate
			// export.
			return await ExportCertificateToFileCoreAsync(readerInfo, certificateInfo.Subject, (cardService) => cardService.ExportCertificate(certificateInfo)).ConfigureAwait(false);
		}

		private byte[] GetSecureStringAsBytes(SecureString secureString)
		{
			// The SecureString is turned into a plain string and then into ASCII bytes, one byte
			// per character, and any character outside ASCII is encoded as '?'.
			return Encoding.ASCII.GetBytes(secureString.ConvertToString());
		}

		/// <summary>
		/// Suggests a file name from the subject's CN, asks the user where to save, gets the bytes
		/// from the card through the delegate and writes them. For example, subject "CN=Jan Novak,
		/// O=Org" suggests "Jan Novak.cer", and a subject with no CN suggests "CertExport.cer".
		/// </summary>
		private async Task<string> ExportCertificateToFileCoreAsync(ReaderInfo readerInfo, string subject, Func<ICardService, byte[]> exportDelegate)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));

			var commonName = certificateTextService.GetDnCommonName(subject);

			var fileName = certificateTextService.GetValidFileName(commonName);
			// The fallback name also covers a common name that cleans up to null or whitespace.
			if (string.IsNullOrEmpty(fileName?.Trim()))
			{
				fileName = "CertExport";
			}
			fileName += ".cer";

			var result = fileDialogService.ShowSaveFileDialog("X.509 Certificate (*.cer)|*.cer|All files (*.*)|*.*", fileName);
			// Cancelling throws before any card call is made.
			if ((result == null) || !result.UserSelected)
				throw new UserCancelledOperationException("Uživatel stornoval výběr souboru pro uložení");

			fileName = result.FileName;
			var hWnd = mainWindowContext.MainWindowHandle;

			// The bytes that are written come from the delegate's card service call, made in the
			// background on a service disposed right after.
			var rawData = await Task.Run(() =>
			{
				using (var cardService = cardServiceProvider.GetCardService(readerInfo))
				{
					return exportDelegate.Invoke(cardService);
				}
			}).ConfigureAwait(false);

			// Only write failures are wrapped, with a Czech message asking the user to check write
			// permission or pick another folder; card errors from the export propagate unwrapped.
			try
			{
				await fileService.WriteFileAsync(fileName, rawData, CancellationToken.None).ConfigureAwait(false);
			}
			catch (Exception exc)
			{
				throw new ApplicationException("Export certifikátu se nezdařil. Ujistěte se, že máte v daném adresáři oprávnění zápisu, popř. zkuste uložit certifikát do jiného adresáře.", exc);
			}

			Logger.Info("Export certifikátu do souboru " + fileName + " úspěšně dokončen");
			return fileName;
		}

		/// <inheritdoc />
		public bool CanShowCertificate(CertificateInfo certificateInfo)
		{
			// Null-safe, so it returns false for a null certificateInfo.
			return (certificateInfo?.RawCertificate != null);
		}

		/// <inheritdoc />
		public void ShowCertificate(CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			// Null certificateInfo throws from the guard, but bad or missing raw bytes are handled
			// inside the core method and never throw to the caller.
			ShowCertificateCore(certificateInfo.RawCertificate);
		}

		/// <inheritdoc />
		public bool CanShowCaCertificate(CaCertificateInfo certificateInfo)
		{
			return (certificateInfo?.RawCertificate != null);
		}

		/// <inheritdoc />
		public void ShowCaCertificate(CaCertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			ShowCertificateCore(certificateInfo.RawCertificate);
		}

		private void ShowCertificateCore(byte[] certRaw)
		{
			try
			{
				var hWnd = mainWindowContext.MainWindowHandle;
				// The bytes are parsed into a certificate, shown in the system dialog with the
				// main window handle, and disposed once the dialog call returns.
				using (var cert = new X509Certificate2(certRaw))
				{
					X509Certificate2UI.DisplayCertificate(cert, hWnd);
				}
				Logger.Info("Zobrazení certifikátu v dialogovém okně systému úspěšně dokončen");
			}
			catch (Exception exc)
			{
				// Any parse or dialog failure is logged and shown as an error box with a fixed
				// Czech prefix, and it is not rethrown.
				HandleException("Chyba zobrazení informací o certifikátu.", exc);
			}
		}

		/// <inheritdoc />
		public bool CanImportCertificateFromWindows(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			// Import from Windows needs the certificate to be present in the Windows store and not
			// already on the card.
			return (readerInfo != null) && (certificateInfo != null) && certificateInfo.IsPresentInWindows && !certificateInfo.IsImportedOnCard;
		}

		/// <inheritdoc />
		public async Task ImportCertificateFromWindowsAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			try
			{
				// As in the file import, the registration state is captured before the card call.
				var isRegisteredInWindows = certificateInfo.IsRegisteredInWindows;
				var hWnd = mainWindowContext.MainWindowHandle;
				await Task.Run(() =>
				{
					using (var cardService = cardServiceProvider.GetCardService(readerInfo))
					{
						cardService.ImportCertificateFromWindows(certificateInfo, hWnd, null);
					}
				}).ConfigureAwait(false);
				// Re-registration after a successful card import is handled the same way as in the
				// file import, with the same wrapped message on failure.
				try
				{
					if (isRegisteredInWindows)
					{
						await UnregisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(false);
					}
					await RegisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(false);
				}
				catch (Exception exc)
				{
					this.Logger.Error(exc.Message);
					throw new ApplicationException("Certifikát byl úspěšně importován do čipu karty, ale nepodařilo se jej registrovat do operačního systému. Některé aplikace nebudou schopny certifikát použít.", exc);
				}

				Logger.Info("Import certifikátu z operačního systému úspěšně dokončen");
			}
			catch (FileNotFoundException exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
			catch (CardException exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
			catch (Win32Exception exc)
			{
				Logger.Error(exc.Message);
				throw;
			}
		}

		/// <inheritdoc />
		public bool CanRegisterCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			// Registering needs raw bytes and a certificate that is on the card but not yet
			// registered in Windows.
			return (readerInfo != null) && ((certificateInfo?.RawCertificate != null) && (certificateInfo.IsRegisteredInWindows == false) && certificateInfo.IsImportedOnCard);
		}

		/// <inheritdoc />
		public async Task RegisterCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			// The method repeats the Can check for the registered flag and throws when the
			// certificate is already registered.
			if (certificateInfo.IsRegisteredInWindows)
				throw new InvalidOperationException("Certificate already registered in Windows store");

			await Task.Run(() =>
			{
				using (var cardService = cardServiceProvider.GetCardService(readerInfo))
				{
					cardService.RegisterCertificateIntoWindows(certificateInfo);
				}
			}).ConfigureAwait(false);
			Logger.Info("Registrace certifikátu do operačního systému úspěšně dokončena");
		}

		/// <inheritdoc />
		public bool CanUnregisterCertificate(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			// Unregistering needs raw bytes and a certificate currently registered in Windows.
			return (readerInfo != null) && ((certificateInfo?.RawCertificate != null) && certificateInfo.IsRegisteredInWindows);
		}

		/// <inheritdoc />
		public async Task UnregisterCertificateAsync(ReaderInfo readerInfo, CertificateInfo certificateInfo)
		{
			Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
			Guard.ThrowIfNull(certificateInfo, nameof(certificateInfo));

			// The method throws when the flag shows the certificate is not registered, so callers
			// must check the flag first, as the delete and import flows do.
			if (!certificateInfo.IsRegisteredInWindows)
				throw new InvalidOperationException("Certificate is not registered in Windows store");

			await Task.Run(() =>
			{
				using (var cardService = cardServiceProvider.GetCardService(readerInfo))
				{
					cardService.UnregisterCertificateFromWindows(certificateInfo);
				}
			}).ConfigureAwait(false);
			Logger.Info("Odregistrace certifikátu z operačního systému úspěšně dokončena");
		}

		private byte[] ReadCertificateFromFile(string fileName)
		{
			var rawData = File.ReadAllBytes(fileName);
			return rawData;
		}
	}
}
