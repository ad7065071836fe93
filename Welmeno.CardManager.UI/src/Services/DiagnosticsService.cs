/*
 * Collects diagnostics from several providers at once and renders them as grouped plain text. It
 * also saves text or zip content to a file the user picks in a save dialog, and reports exceptions
 * by logging them and showing a message box. A cancelled dialog raises
 * UserCancelledOperationException. A failed write is wrapped in an ApplicationException carrying a
 * localized message, which the ApplicationException overload of HandleException later shows
 * unchanged. Logger starts as NullLogger and can be replaced through the settable property.
 */
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Extensions;
using Welmeno.CardManager.Services.Diagnostics;
using Welmeno.Castle.Extensions.Aspects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class DiagnosticsService : IDiagnosticsService
    {
        private readonly IDiagnosticsTaskProvider diagnosticsTaskProvider;
        private readonly IFileDialogService fileDialogService;
        private readonly IFileService fileService;
        private readonly IDialogBoxService dialogBoxService;
        private readonly ILocalizationService localizationService;

        /// <summary>
        /// Initialized to NullLogger in the constructor, so logging calls work before a real logger
        /// is assigned.
        /// </summary>
        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        public DiagnosticsService(IDiagnosticsTaskProvider diagnosticsTaskProvider, IFileDialogService fileDialogService, IFileService fileService, IDialogBoxService dialogBoxService, ILocalizationService localizationService)
        {
            Guard.ThrowIfNull(diagnosticsTaskProvider, nameof(diagnosticsTaskProvider));
            Guard.ThrowIfNull(fileDialogService, nameof(fileDialogService));
            Guard.ThrowIfNull(fileService, nameof(fileService));
            Guard.ThrowIfNull(dialogBoxService, nameof(dialogBoxService));
            Guard.ThrowIfNull(localizationService, nameof(localizationService));
            this.diagnosticsTaskProvider = diagnosticsTaskProvider;
            this.fileDialogService = fileDialogService;
            this.fileService = fileService;
            this.dialogBoxService = dialogBoxService;
            this.localizationService = localizationService;
            Logger = global::Castle.Core.Logging.NullLogger.Instance;
        }

        [return: SkipLogging]
        public async Task<IEnumerable<DiagnosticsInfo>> ReadDiagnosticsAsync([SkipLogging] CancellationToken cancellationToken)
        {
            // Select is lazy, so the tasks start only when WhenAll enumerates them. Each
            // provider's GetDiagnostics runs on the thread pool. The token goes both to
            // GetDiagnostics and to Task.Run, so a token that is already cancelled keeps tasks
            // from starting.
            var tasks = diagnosticsTaskProvider.GetTasks().Select(t => Task.Run(() => t.GetDiagnostics(cancellationToken), cancellationToken));

            // If any task faults or is cancelled, the await rethrows. The success log line and the
            // return are then skipped. Because of ConfigureAwait(false), the rest of the method
            // may run off the UI thread.
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);
            Logger.Info("Vyhodnocení diagnostických informací úspěšně dokončeno");
            // Flattens the per-provider results: providers returning 2 and 3 entries give 5
            // DiagnosticsInfo items in provider order.
            return results.SelectMany(r => r);
        }

        [return: SkipLogging]
        public async Task<string> ReadDiagnosticsTextAsync([SkipLogging] CancellationToken cancellationToken)
        {
            // OrderBy is a stable sort, so entries with the same Type keep the order the providers
            // returned them in.
            var diagnosticsList = (await ReadDiagnosticsAsync(cancellationToken).ConfigureAwait(false)).OrderBy(x => x.Type);
            StringBuilder sbDiagnostics = new StringBuilder();
            foreach (var diagnosticsInfo in diagnosticsList)
            {
                string typeName = GetDiagnosticString(diagnosticsInfo.Type);
                // One header is written per DiagnosticsInfo, so two entries with the same Type
                // produce two headers. Each header is followed by "Name: Value" lines for its
                // items.
                sbDiagnostics.Append($"- {typeName} -------------------------------{Environment.NewLine}");
                foreach (var item in diagnosticsInfo.Items)
                {
                    sbDiagnostics.Append($"{item.Name}: {item.Value}{Environment.NewLine}");
                }
            }

            return sbDiagnostics.ToString();
        }

        /// <summary>
        /// Turns an enum value into an upper-case heading with a space before the known suffix. For
        /// example, ApplicationInformation becomes "APPLICATIONINFORMATION" and then "APPLICATION
        /// INFORMATION". Cryptography contains no suffix, so Replace leaves "CRYPTOGRAPHY". Values
        /// not listed are only upper-cased.
        /// </summary>
        private string GetDiagnosticString(DiagnosticsType diagnosticsType)
        {
            switch (diagnosticsType)
            {
                case DiagnosticsType.Cryptography:
                case DiagnosticsType.ApplicationInformation:
                case DiagnosticsType.SystemInformation:
                case DiagnosticsType.NetInformation:
                    return diagnosticsType.ToString().ToUpper().Replace("INFORMATION", " INFORMATION");
                case DiagnosticsType.DriversRegistered:
                    return diagnosticsType.ToString().ToUpper().Replace("REGISTERED", " REGISTERED");
                case DiagnosticsType.ReadersConnected:
                    return diagnosticsType.ToString().ToUpper().Replace("CONNECTED", " CONNECTED");
                default:
                    return diagnosticsType.ToString().ToUpper();
            }
        }

        public async Task<string> ExportToTextFileAsync(string textContent, string recommendedFileName)
        {
            Guard.ThrowIfNull(textContent, nameof(textContent));
            // recommendedFileName may be null or empty, in which case the dialog opens without a
            // preset name. The filter offers text files first, then all files.
            var dialogResult = fileDialogService.ShowSaveFileDialog("Textový Dokument (*.txt)|*.txt|All files (*.*)|*.*", recommendedFileName);

            // A null result or one without a selection counts as cancellation. Callers can
            // therefore tell a user abort apart from a failed write.
            if (dialogResult == null || !dialogResult.UserSelected)
            {
                throw new UserCancelledOperationException("Uživatel stornoval výběr souboru pro uložení.");
            }

            string fileName = dialogResult.FileName;
            try
            {
                // CancellationToken.None means the write cannot be cancelled once the user has
                // chosen a file.
                await fileService.WriteTextFileAsync(fileName, textContent, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                // Any write failure becomes an ApplicationException whose message is the localized
                // format string filled with the chosen path. The original exception is kept as
                // InnerException.
                throw new ApplicationException(string.Format(localizationService.GetLocalizedText("Messages_Error_DiagnosticsExportSaveFailed"), fileName), exc);
            }

            return fileName;
        }

        /// <summary>
        /// Works like ExportToTextFileAsync, with a zip filter, but writes the raw bytes with
        /// WriteFileAsync. It returns the chosen path on success.
        /// </summary>
        public async Task<string> ExportToZipFileAsync(byte[] byteContent, string recommendedFileName)
        {
            Guard.ThrowIfNull(byteContent, nameof(byteContent));
            var dialogResult = fileDialogService.ShowSaveFileDialog("Zip Soubor (*.zip)|*.zip|All files (*.*)|*.*", recommendedFileName);

            if (dialogResult == null || !dialogResult.UserSelected)
            {
                throw new UserCancelledOperationException("Uživatel stornoval výběr souboru pro uložení.");
            }

            string fileName = dialogResult.FileName;
            try
            {
                await fileService.WriteFileAsync(fileName, byteContent, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                throw new ApplicationException(string.Format(localizationService.GetLocalizedText("Messages_Error_DiagnosticsExportSaveFailed"), fileName), exc);
            }

            return fileName;
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
        {
            // Win32Exception.ErrorCode is the exception's HRESULT, not NativeErrorCode. The
            // message reads "prefix Chyba: message, code".
            string messageText = $"{messagePrefix} Chyba: {exc.Message}, {exc.ErrorCode}";

            Logger.Error(messageText, exc);

            // The same text goes to the log and to an OK-only message box. DialogBoxService takes
            // care of running it on the UI thread.
            dialogBoxService.Show(owner, messageText, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
        {
            // For card errors, the CardException's Reason is appended in place of a numeric code.
            string messageText = $"{messagePrefix} Chyba: {exc.Message}, {exc.Reason}";

            Logger.Error(messageText, exc);

            dialogBoxService.Show(owner, messageText, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error)
        {
            // The message is shown without a prefix because it is expected to be complete already,
            // like the localized messages produced by the export methods.
            string messageText = exc.Message;
            Logger.Error(messageText, exc);

            dialogBoxService.Show(owner, messageText, MessageBoxButton.OK, messageBoxImage, MessageBoxResult.OK);
        }

        [SkipLogging]
        public void HandleException(Window owner, string messagePrefix, Exception exc)
        {
            // Catch-all overload: it always uses the error icon and appends Exception.HResult.
            string messageText = $"{messagePrefix} Chyba: {exc.Message}, {exc.HResult}";

            Logger.Error(messageText, exc);

            dialogBoxService.Show(owner, messageText, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }
    }
}
