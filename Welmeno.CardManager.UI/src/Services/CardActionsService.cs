/*
 * Runs the UI-side card actions: choosing a file, asking for PFX and PIN passwords, importing a
 * PFX key or a CA certificate onto a card, and turning failures into logged, localized message
 * boxes. The import methods read the file asynchronously, then do all card work inside Task.Run
 * with a card service from ICardServiceProvider, and call WaitForDialogClose after that service is
 * disposed. The Select/Get methods throw UserCancelledOperationException on cancel, so a caller
 * chains them with the imports and catches that exception along with the ones the handlers below
 * report.
 */
using System.ComponentModel;
using System.Security;
using System.Text;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Resources;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Views;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services;

[LoggingAspect]
public class CardActionsService : ICardActionsService
{
    /// <summary>
    /// Starts as Castle's NullLogger, so logging calls do nothing until a logger is assigned to
    /// this property.
    /// </summary>
    public global::Castle.Core.Logging.ILogger Logger { get; set; } =
        global::Castle.Core.Logging.NullLogger.Instance;

    private readonly ICardServiceProvider cardServiceProvider;
    private readonly IMainWindowContext mainWindowContext;
    private readonly IFileDialogService fileDialogService;
    private readonly IFileService fileService;
    private readonly ICertificateTextService certificateTextService;
    private readonly IDialogBoxService dialogBoxService;
    private readonly INavigationService navigationService;
    private readonly IPfxImportValidatorService pfxImportValidator;
    private readonly IPinActionsService pinActionsService;
    private readonly ILocalizationService _loc;

    private readonly IDictionary<CardType, string[]> supportedCardEccKeyAlgorithms =
        new Dictionary<CardType, string[]> { [CardType.PIVChip] = ["ECDSA_P256", "ECDSA_P384", "ECDSA_P521", "ECDH_P256", "ECDH_P384", "ECDH_P521"] };

    public CardActionsService(
        ICardServiceProvider cardServiceProvider,
        IMainWindowContext mainWindowContext,
        IFileDialogService fileDialogService,
        IFileService fileService,
        ICertificateTextService certificateTextService,
        IDialogBoxService dialogBoxService,
        INavigationService navigationService,
        IPfxImportValidatorService pfxImportValidator,
        IPinActionsService pinActionsService,
        ILocalizationService localizationService)
    {
        Guard.ThrowIfNull(cardServiceProvider, nameof(cardServiceProvider));
        Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
        Guard.ThrowIfNull(fileDialogService, nameof(fileDialogService));
        Guard.ThrowIfNull(fileService, nameof(fileService));
        Guard.ThrowIfNull(certificateTextService, nameof(certificateTextService));
        Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
        Guard.ThrowIfNull(navigationService, nameof(navigationService));
        Guard.ThrowIfNull(pfxImportValidator, nameof(pfxImportValidator));
        Guard.ThrowIfNull(pinActionsService, nameof(pinActionsService));
        Guard.ThrowIfNull(localizationService, nameof(localizationService));

        this.cardServiceProvider = cardServiceProvider;
        this.mainWindowContext = mainWindowContext;
        this.fileDialogService = fileDialogService;
        this.fileService = fileService;
        this.certificateTextService = certificateTextService;
        this.dialogBoxService = dialogBoxService;
        this.navigationService = navigationService;
        this.pfxImportValidator = pfxImportValidator;
        this.pinActionsService = pinActionsService;
        _loc = localizationService;
    }

    /// <summary>
    /// True only with a reader and a card, a global PIN that GetIsPinValid accepts, and free key
    /// containers. If Pins is null, Any is skipped and the null compared with true gives false.
    /// </summary>
    public bool CanImportKey(ReaderInfo? readerInfo, CardInfo? cardInfo) =>
        readerInfo != null && cardInfo!= null && cardInfo.Pins?.Any(p =>
                p.Type == PinType.GlobalPin && cardInfo.GetIsPinValid(p)) == true &&
            cardInfo.FreeKeyContainers != 0;

    [return: SkipLogging]
    public async Task<KeyInfo?> ImportKeyFromFile(ReaderInfo readerInfo, CardInfo cardInfo, string fileName,
        SecureString pfxPassword)
    {
        Guard.ThrowIfNull(readerInfo, nameof(readerInfo));
        Guard.ThrowIfNull(cardInfo, nameof(cardInfo));
        Guard.ThrowIfNullOrEmpty(fileName, nameof(fileName));

        // Read before the first await, because after ConfigureAwait(false) and inside Task.Run the
        // code may run on a thread-pool thread.
        var mainWindowHandle = mainWindowContext.MainWindowHandle;

        var data = await fileService.ReadFileAsync(fileName, CancellationToken.None).ConfigureAwait(false);
        var pfx = new Pfx(data, pfxPassword);

        // A PFX that the validator rejects makes this throw before any card service is opened.
        ValidateImportedPfx(cardInfo, pfx);

        // Generated once, before the background work, so the name passed to ImportPfx is fixed for
        // the whole import.
        var keyName = GenerateKeyName();
        var key = await Task.Run(() =>
        {
            KeyInfo? key;
            // The service is disposed before WaitForDialogClose, so the card is released before
            // that wait starts.
            using (var service = cardServiceProvider.GetCardService(readerInfo))
            {
                key = service.ImportPfx(cardInfo, data, pfxPassword, keyName, mainWindowHandle, null);
            }

            mainWindowContext.WaitForDialogClose();
            return key;
        }).ConfigureAwait(false);

        // key may be null here, which logs an empty name.
        Logger.Info($"Import of key {key?.Name} from file {fileName} completed successfully");
        return key;
    }

    public bool
        CanImportCaCertificateFromFile(ReaderInfo? readerInfo, CardInfo? cardInfo) => readerInfo != null && cardInfo != null;

    /// <summary>
    /// Reads the file, then on a pool thread opens one minidriver transaction that covers both the
    /// PIN verification and the certificate write, so the import uses the session the PIN was just
    /// checked in. It takes the card's first global PIN and relies on Pins being non-null.
    /// </summary>
    public async Task<CaCertificateInfo?> ImportCaCertificateFromFileAsync(ReaderInfo readerInfo, CardInfo cardInfo,
        string fileName, SecureString? password = null)
    {
        // Verify PIN.
        var pinInfo = cardInfo.Pins!.FirstOrDefault(p => p.Type == PinType.GlobalPin)!;

        var mainWindowHandle = mainWindowContext.MainWindowHandle;
        var data = await fileService.ReadFileAsync(fileName, CancellationToken.None).ConfigureAwait(false);
        CaCertificateInfo? certificateInfo = null;
        await Task.Run(() =>
        {
            using (var service = cardServiceProvider.GetCardService(readerInfo))
            {
                using (var transaction = service.CreateMinidriverTransaction(false))
                {
                    byte[]? pinBytes = null;
                    // The password is converted only when one is given; otherwise VerifyPin
                    // receives null bytes along with the window handle.
                    if (password is not null)
                    {
                        pinBytes = GetSecureStringAsBytes(password);
                    }

                    var authStatus = service.VerifyPin(transaction, pinInfo, pinBytes, out var triesLeft,
                        mainWindowHandle);
                    // The verify status and remaining tries are checked before the import on the
                    // same transaction.
                    pinActionsService.ValidatePinVerifyResult(authStatus, triesLeft, pinInfo.Type);

                    // Import certificate.
                    certificateInfo = service.ImportCaCertificate(transaction, cardInfo, data);
                }
            }

            mainWindowContext.WaitForDialogClose();
        }).ConfigureAwait(false);
        // Set only inside the background lambda; it stays null if ImportCaCertificate returns
        // null.
        return certificateInfo;
    }

    private byte[] GetSecureStringAsBytes(SecureString secureString)
    {
        // Encodes each character of the plain-text copy as one ASCII byte, so a 6-character PIN
        // gives 6 bytes.
        return Encoding.ASCII.GetBytes(secureString.ConvertToString());
    }

    private void ValidateImportedPfx(CardInfo cardInfo, Pfx pfx)
    {
        pfxImportValidator.EnsureCanImportPfx(cardInfo, pfx);
    }

    /// <summary>
    /// Any dialog result other than OK throws, so a password is returned only from a confirmed
    /// dialog.
    /// </summary>
    public SecureString? GetPfxPassword()
    {
        var dialogResult = navigationService.ShowDialog<GetPfxPasswordView, IGetPfxPasswordViewModel>(
            out var viewModel);

        if (dialogResult != MessageBoxResult.OK)
            throw new UserCancelledOperationException("User canceled the PFX file password entry");

        return viewModel.Password;
    }

    /// <summary>
    /// Displays the GetPinPasswordView window and gets the Pin password entered by the user.
    /// </summary>
    /// <param name="pinInfo">The PIN info of the pin for which the password is to be entered.</param>
    /// <returns>The password.</returns>
    public SecureString GetPinPassword(PinInfo pinInfo)
    {
        // The title joins the localized Verification text and the PIN's name with a space.
        var dialogResult = navigationService.ShowDialog<GetPinPasswordView, IGetPinPasswordViewModel>(
            c =>
            {
                c.WindowTitle = $"{_loc.Get("Verification")} {pinInfo.Name}";
                c.PinInfo = pinInfo;
            }, true);

        // A result other than OK becomes UserCancelledOperationException instead of an empty
        // password.
        if (dialogResult.Result != MessageBoxResult.OK)
            throw new UserCancelledOperationException("User canceled the PIN entry");

        return dialogResult.Model.Password;
    }

    /// <summary>
    /// Opens a file selection dialog for a private key to be imported. 
    /// </summary>
    public string SelectFileNameForKeyImport()
    {
        // Filter pairs are description|pattern: the first entry limits the list to .p12 and .pfx
        // files, the second shows all files.
        var filter = $"{_loc.Get("FilesWithPrivateKey")} (*.p12;*.pfx)|*.p12;*.pfx|All files (*.*)|*.*";
        var dialogResult = fileDialogService.ShowOpenFileDialog(filter);

        // A null result and an unconfirmed selection are both treated as cancellation.
        if (dialogResult == null || !dialogResult.UserSelected)
            throw new UserCancelledOperationException("User canceled the file selection for import");

        return dialogResult.FileName!;
    }

    public string SelectFileNameForCertificateImport()
    {
        var dialogResult = fileDialogService.ShowOpenFileDialog(
            "X.509 Certificate (*.cer;*.crt)|*.cer;*.crt|All files (*.*)|*.*");

        if (dialogResult == null || !dialogResult.UserSelected)
            throw new UserCancelledOperationException("User canceled the file selection for import");

        return dialogResult.FileName!;
    }

    /// <summary>
    /// Builds "imp", the local date as yyyyMMdd, a hyphen and a 36-character GUID, 48 characters in
    /// all, then keeps the first Constants.MaxKeyContainerNameLength characters. The 12-character
    /// prefix is kept whole and the GUID supplies the rest; the limit must not exceed 48, or
    /// Substring throws.
    /// </summary>
    private string GenerateKeyName() => 
        $"imp{DateTime.Now:yyyyMMdd}-{Guid.NewGuid()}".Substring(0, Constants.MaxKeyContainerNameLength);

    #region Exception handlers

    /// <summary>
    /// A user cancel is only logged at debug level with no dialog. An already-loaded key and a
    /// wrong PIN get fixed localized texts, and any other reason shows the exception message and
    /// reason. Every case except cancel is logged as an error and shown with a warning icon.
    /// </summary>
    [SkipLogging]
    public void HandleImportKeyFromFileException(CardException exc)
    {
        string message;

        switch (exc.Reason)
        {
            case CardExceptionReason.UserCancel:
                Logger.Debug(_loc.Get("CardActionService_ExceptionMessage1"));
                return;

            case CardExceptionReason.KeyAlreadyLoaded:
                message = _loc.Get("CardActionService_ExceptionMessage2");
                break;

            case CardExceptionReason.PinIncorrect:
                message = message = _loc.Get("CardActionService_ExceptionMessage3");
                break;

            default:
                message = $"{_loc.Get("Messages_Error_KeyImportFailed")} {_loc.Get("Error")}: {exc.Message}, {exc.Reason}";
                break;
        }

        Logger.Error(message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, message, messageBoxImage: MessageBoxImage.Warning);
    }

    /// <summary>
    /// Win32 failures during key import show the exception message and its ErrorCode, logged and
    /// shown like the default card case above.
    /// </summary>
    [SkipLogging]
    public void HandleImportKeyFromFileException(Win32Exception exc)
    {
        var message =
            $"{_loc.Get("Messages_Error_KeyImportFailed")} {_loc.Get("Error")}: {exc.Message}, {exc.ErrorCode}";
        Logger.Error(message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, message, messageBoxImage: MessageBoxImage.Warning);
    }

    /// <summary>
    /// Shared format "prefix Error: message, code", with the localized Error word; the icon
    /// defaults to Error but can be lowered to a warning.
    /// </summary>
    [SkipLogging]
    public void HandleException(string messagePrefix, Win32Exception exc,
        MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        var message = $"{messagePrefix} {_loc.Get("Error")}: {exc.Message}, {exc.ErrorCode}";

        Logger.Error(message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, message, messageBoxImage: messageBoxImage);
    }

    /// <summary>
    /// Same format as the Win32 overload, with the card failure reason in place of the error code.
    /// </summary>
    [SkipLogging]
    public void HandleException(string messagePrefix, CardException exc,
        MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        var message = $"{messagePrefix} {_loc.Get("Error")}: {exc.Message}, {exc.Reason}";

        Logger.Error(message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, message, messageBoxImage: messageBoxImage);
    }

    /// <summary>
    /// Shows the exception message alone, with no prefix or code appended.
    /// </summary>
    [SkipLogging]
    public void HandleException(ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
    {
        Logger.Error(exc.Message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, exc.Message, messageBoxImage: messageBoxImage);
    }

    /// <summary>
    /// For any other exception the HResult is appended, and the icon is always Error.
    /// </summary>
    [SkipLogging]
    public void HandleException(string messagePrefix, Exception exc)
    {
        var message = $"{messagePrefix} {_loc.Get("Error")}: {exc.Message}, {exc.HResult}";
        Logger.Error(message, exc);
        dialogBoxService.Show(mainWindowContext.MainWindow, message, messageBoxImage: MessageBoxImage.Error);
    }

    #endregion
}
