/*
 * Diagnostics contract that reads diagnostics either as DiagnosticsInfo items or as one text
 * block, both cancellable, and writes text or zip bytes to a named file, each returning a string
 * task. Exceptions are handled against an owner window; the overloads differ by exception type,
 * and the ApplicationException, Win32Exception and CardException ones let the caller pick the
 * MessageBoxImage, defaulting to Error, while the plain Exception one takes no icon.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Services.Diagnostics;

namespace Welmeno.CardManager.Services
{
    public interface IDiagnosticsService
    {
        Task<IEnumerable<DiagnosticsInfo>> ReadDiagnosticsAsync(CancellationToken cancellationToken);

        Task<string> ReadDiagnosticsTextAsync(CancellationToken cancellationToken);

        Task<string> ExportToTextFileAsync(string textContent, string fileName);

        Task<string> ExportToZipFileAsync(byte[] byteContent, string fileName);

        void HandleException(Window owner, System.ApplicationException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        void HandleException(Window owner, string messagePrefix, System.ComponentModel.Win32Exception exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        void HandleException(Window owner, string messagePrefix, CardException exc, MessageBoxImage messageBoxImage = MessageBoxImage.Error);

        void HandleException(Window owner, string messagePrefix, System.Exception exc);
    }
}
