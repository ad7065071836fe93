/*
 * Carries out user actions on a smart-card key: testing it, deleting it and unregistering its
 * Windows certificate when one is registered, exporting its public part to a file chosen in a save
 * dialog, and setting or clearing its default-container flag. Every card operation runs inside
 * Task.Run. Each one gets its own card service from cardServiceProvider for the given reader and
 * disposes it before the task ends. Default-container changes first verify a PIN inside the same
 * minidriver transaction, using password text if the caller passes one. The Can methods report
 * whether an action applies to a key, and the HandleException overloads build, log and show error
 * messages in a message box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class KeyActionsService : IKeyActionsService
    {
        private readonly ICardServiceProvider cardServiceProvider;
        private readonly IMainWindowContext mainWindowContext;
        private readonly IFileDialogService fileDialogService;
        private readonly ICertificateActionsService certificateActionsService;
        private readonly IFileService fileService;
        private readonly IDialogBoxService dialogBoxService;
        private readonly INavigationService navigationService;
        private readonly IPinActionsService pinActionsService;

        /// <summary>
        /// Public and settable so a logger can be assigned after construction; until then the
        /// constructor's NullLogger.Instance takes calls and discards them.
        /// </summary>
        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        public KeyActionsService(
            ICardServiceProvider cardServiceProvider,
            IMainWindowContext mainWindowContext,
            IFileDialogService fileDialogService,
            ICertificateActionsService certificateActionsService,
            IFileService fileService,
            IDialogBoxService dialogBoxService,
            INavigationService navigationService,
            IPinActionsService pinActionsService)
        {
            // Every dependency is checked here, so the action methods use the fields without null
            // checks of their own.
            Guard.ThrowIfNull(cardServiceProvider, nameof(cardServiceProvider));
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(fileDialogService, nameof(fileDialogService));
            Guard.ThrowIfNull(certificateActionsService, nameof(certificateActionsService));
            Guard.ThrowIfNull(fileService, nameof(fileService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(navigationService, nameof(navigationService));
            Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
            this.cardServiceProvider = cardServiceProvider;
            this.mainWindowContext = mainWindowContext;
            this.fileDialogService = fileDialogService;
            this.certificateActionsService = certificateActionsService;
            this.fileService = fileService;
            this.dialogBoxService = dialogBoxService;
            this.navigationService = navigationService;
            this.pinActionsService = pinActionsService;
            this.Logger = NullLogger.Instance;
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, Exception exc)
        {
            // Same as the four-argument form with no suffix, so the text ends at the HResult.
            HandleException(owner, messagePrefix, null, exc);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, string messageSuffix, Exception exc)
        {
            // The text is the prefix, a space, "Chyba:", the exception message and its HResult,
            // then ". " and the suffix only when the suffix is non-empty. For prefix "Export
            // failed.", message "Denied", HResult 5 and suffix "Retry" the result is "Export
            // failed. Chyba: Denied, 5. Retry". The same text is logged with the exception and
            // shown as an OK box with the Hand icon.
            string message = messagePrefix + $" Chyba: {exc.Message}, {exc.HResult}";
            if (!string.IsNullOrEmpty(messageSuffix))
            {
                message = message + ". " + messageSuffix;
            }
            Logger.Error(message, exc);
            dialogBoxService.Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, System.ComponentModel.Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            HandleException(owner, messagePrefix, null, exc, messageBoxImage);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, string messageSuffix, System.ComponentModel.Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            // Like the general form, but reports the Win32 ErrorCode and shows the icon the caller
            // passes.
            string message = messagePrefix + $" Chyba: {exc.Message}, {exc.ErrorCode}";
            if (!string.IsNullOrEmpty(messageSuffix))
            {
                message = message + ". " + messageSuffix;
            }
            Logger.Error(message, exc);
            dialogBoxService.Show(owner, message, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, Welmeno.CardManager.Card.CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            HandleException(owner, messagePrefix, null, exc, messageBoxImage);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, string messageSuffix, Welmeno.CardManager.Card.CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            // Reports the card exception's Reason in place of a numeric code.
            string message = messagePrefix + $" Chyba: {exc.Message}, {exc.Reason}";
            if (!string.IsNullOrEmpty(messageSuffix))
            {
                message = message + ". " + messageSuffix;
            }
            Logger.Error(message, exc);
            dialogBoxService.Show(owner, message, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, System.ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            // Uses the exception's own message as the whole text.
            HandleException(owner, exc.Message, exc, MessageBoxImage.Hand);
        }

        [SkipLogging]
        public void HandleException(Window owner, string message, System.ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Hand)
        {
            // The message is logged and shown as given, with no "Chyba:" part appended.
            Logger.Error(message, exc);
            dialogBoxService.Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        public bool CanTestKey(KeyInfo keyInfo)
        {
            // Test, delete and export need only a selected key.
            return keyInfo != null;
        }

        public async Task TestKeyAsync(ReaderInfo readerInfo, KeyInfo keyInfo)
        {
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));

            // Read before Task.Run, so the background work receives a value taken on the calling
            // thread.
            var windowHandle = mainWindowContext.MainWindowHandle;

            await Task
                .Run(() =>
                {
                    // The card service is disposed when the lambda ends, whether TestKey succeeds
                    // or throws; a failure surfaces from the awaited task to the caller.
                    using var cardService = cardServiceProvider.GetCardService(readerInfo);
                    cardService.TestKey(keyInfo, windowHandle);
                })
                .ConfigureAwait(false);

            // Because of ConfigureAwait(false) above, this line may run on a thread-pool thread,
            // and it touches no UI objects.
            Logger.Info("Test klíče " + keyInfo?.Name + " úspěšně dokončen");
        }

        public bool CanDeleteKey(KeyInfo keyInfo)
        {
            return keyInfo != null;
        }

        public async Task DeleteKeyAsync(ReaderInfo readerInfo, KeyInfo keyInfo)
        {
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));

            // Taken before deletion; the unregister step after the delete uses these captured
            // values.
            var certificateInfo = keyInfo.Certificate;
            bool registeredInWindows = certificateInfo != null && certificateInfo.IsRegisteredInWindows;
            var windowHandle = mainWindowContext.MainWindowHandle;

            await Task
                .Run(() =>
                {
                    using (var cardService = cardServiceProvider.GetCardService(readerInfo))
                    {
                        // The card service is disposed before WaitForDialogClose runs.
                        cardService.DeleteKey(keyInfo, windowHandle);
                    }
                    // wait for dialog box in CryptoAPI minidriver --> hangs
                    mainWindowContext.WaitForDialogClose();
                })
                .ConfigureAwait(false);

            // key is deleted --> remove certificate
            if (registeredInWindows)
            {
                // Unregistering is best effort: the key is already gone, so a failure here is only
                // logged and the method still completes normally and logs success.
                try
                {
                    await this.certificateActionsService.UnregisterCertificateAsync(readerInfo, certificateInfo).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc.Message);
                }
            }

            Logger.Info("Smazání klíče " + keyInfo?.Name + " úspěšně dokončeno");
        }

        public bool CanExportPublicKeyToFile(KeyInfo keyInfo)
        {
            return keyInfo != null;
        }

        [return: SkipLogging]
        public async Task<string> ExportPublicKeyToFileAsync(ReaderInfo readerInfo, KeyInfo keyInfo)
        {
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));

            // Proposed name and filter for the save dialog; the user's choice replaces the name.
            string filename = "KeyExport.pem";
            string filter = "PEM coded public key (*.pem)|*.pem";
            var fileDialogResult = fileDialogService.ShowSaveFileDialog(filter, filename);
            // A null result or a dialog closed without a choice throws
            // UserCancelledOperationException before the card is touched.
            if (fileDialogResult == null || !fileDialogResult.UserSelected)
            {
                throw new UserCancelledOperationException("Uživatel stronoval výběr souboru pro uložení");
            }
            filename = fileDialogResult.FileName;

            var windowHandle = mainWindowContext.MainWindowHandle;

            var exportedData = await Task
                .Run(() =>
                {
                    using var cardService = cardServiceProvider.GetCardService(readerInfo);
                    // Runs on a thread-pool thread; the card service is disposed after the export
                    // returns its data.
                    var data = cardService.ExportPublicKey(keyInfo);
                    return data;
                })
                .ConfigureAwait(false);

            // Any write failure is wrapped in an ApplicationException that asks about write
            // permission and keeps the original as inner exception. The HandleException overloads
            // for ApplicationException show such a message unchanged.
            try
            {
                await this.fileService.WriteFileAsync(filename, exportedData).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Export veřejného klíče se nezdařil. Ujistěte se, že máte v daném adresáři oprávnění zápisu, popř. zkuste uložit data do jiného adresáře.", exc);
            }

            Logger.Info($"Export veřejné části klíče {keyInfo?.Name} do souboru {filename} úspěšně dokončen");
            // Returns the path actually written, which may differ from the proposed KeyExport.pem.
            return filename;
        }

        public bool CanSetDefaultContainer(KeyInfo keyInfo)
        {
            // Offered only for a key that is not yet the default container, on a card that
            // IsUnknownCard does not flag.
            return keyInfo != null && !keyInfo.IsDefaultContainer && !keyInfo.Card.IsUnknownCard();
        }

        public async Task SetDefaultContainerAsync(ReaderInfo readerInfo, KeyInfo keyInfo, PinInfo pinInfo, System.Security.SecureString password = null)
        {
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
            Guard.ThrowIfNull(pinInfo, nameof(pinInfo));

            var windowHandle = mainWindowContext.MainWindowHandle;

            await Task
                .Run(() =>
                {
                    using (var cardService = cardServiceProvider.GetCardService(readerInfo))
                    using (var transaction = cardService.CreateMinidriverTransaction(false))
                    {
                        byte[] passwordBytes = null;
                        // With no password, null bytes go to VerifyPin.
                        if (password != null)
                        {
                            passwordBytes = GetSecureStringAsBytes(password);
                        }
                        var status = cardService.VerifyPin(transaction, pinInfo, passwordBytes, out var attemptsRemaining, windowHandle);
                        // SetDefaultContainer runs only if this validation returns normally; if it
                        // throws, the transaction and card service are still disposed.
                        this.pinActionsService.ValidatePinVerifyResult(status, attemptsRemaining, pinInfo.Type);
                        cardService.SetDefaultContainer(transaction, keyInfo, true);
                    }
                    // wait for dialog box in CryptoAPI minidriver --> hangs
                    mainWindowContext.WaitForDialogClose();
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Converts to a plain string via ConvertToString and encodes it as ASCII, one byte per
        /// character.
        /// </summary>
        private byte[] GetSecureStringAsBytes(System.Security.SecureString secureString)
        {
            return System.Text.Encoding.ASCII.GetBytes(secureString.ConvertToString());
        }

        public bool CanUnsetDefaultContainer(KeyInfo keyInfo)
        {
            // Mirror of CanSetDefaultContainer: here the key must already be the default
            // container.
            return keyInfo != null && keyInfo.IsDefaultContainer && !keyInfo.Card.IsUnknownCard();
        }

        public async Task UnsetDefaultContainerAsync(ReaderInfo readerInfo, KeyInfo keyInfo, PinInfo pinInfo, System.Security.SecureString password = null)
        {
            Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
            Guard.ThrowIfNull(keyInfo, nameof(keyInfo));
            Guard.ThrowIfNull(pinInfo, nameof(pinInfo));

            var windowHandle = mainWindowContext.MainWindowHandle;

            await Task
                .Run(() =>
                {
                    using (var cardService = cardServiceProvider.GetCardService(readerInfo))
                    using (var transaction = cardService.CreateMinidriverTransaction(false))
                    {
                        byte[] passwordBytes = null;
                        if (password != null)
                        {
                            passwordBytes = GetSecureStringAsBytes(password);
                        }
                        var status = cardService.VerifyPin(transaction, pinInfo, passwordBytes, out var attemptsRemaining, windowHandle);
                        this.pinActionsService.ValidatePinVerifyResult(status, attemptsRemaining, pinInfo.Type);
                        // Same steps as SetDefaultContainerAsync, differing only in passing false
                        // here.
                        cardService.SetDefaultContainer(transaction, keyInfo, false);
                    }
                    // wait for dialog box in CryptoAPI minidriver --> hangs
                    mainWindowContext.WaitForDialogClose();
                })
                .ConfigureAwait(false);
        }

        public System.Security.SecureString GetPinPassword(PinInfo pinInfo)
        {
            // Shows GetPinPasswordView as a dialog, with an initializer that sets the title from
            // the PIN name and hands over the PinInfo.
            var result = navigationService.ShowDialog<GetPinPasswordView, IGetPinPasswordViewModel>(m =>
                {
                    m.WindowTitle = $"Ověření {pinInfo.Name}";
                    m.PinInfo = pinInfo;
                }, true);
            // Any result other than OK throws UserCancelledOperationException, so a returned
            // password always comes from a dialog confirmed with OK.
            if (result.Result != MessageBoxResult.OK)
            {
                throw new UserCancelledOperationException("Uživatel stornoval zadání PIN");
            }
            return result.Model.Password;
        }
    }
}
