/*
 * Shows the Win32 save and open file dialogs on the dispatcher's thread, owned by the main window.
 * The outcome becomes a FileDialogResult. The filter must be non-null and non-empty. Any outcome
 * without a file name, whether the user cancelled or the delegate never ran, returns the shared
 * FileDialogResult.NotSelected instance.
 */
using Microsoft.Win32;
using Welmeno.CardManager.Extensions;
using System;
using System.Windows;
using Welmeno.CardManager.Views;
using Welmeno.Castle.Extensions.Aspects;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class FileDialogService : IFileDialogService
    {
        private readonly IMainWindowContext mainWindowContext;
        private readonly IDispatcherProvider dispatcherProvider;
        public global::Castle.Core.Logging.ILogger Logger { get; set;}

        public FileDialogService(IMainWindowContext mainWindowContext, IDispatcherProvider dispatcherProvider)
        {
            Guard.ThrowIfNull(mainWindowContext, nameof(mainWindowContext));
            Guard.ThrowIfNull(dispatcherProvider, nameof(dispatcherProvider));
            this.mainWindowContext = mainWindowContext;
            this.dispatcherProvider = dispatcherProvider;
            Logger = global::Castle.Core.Logging.NullLogger.Instance;
        }

        public FileDialogResult ShowSaveFileDialog(string filter, string fileName = null)
        {
            Guard.ThrowIfNullOrEmpty(filter, nameof(filter));

            string selectedFile = null;
            // The dialog is created and shown inside the dispatcher delegate, and selectedFile is
            // captured by the closure to carry the path back out.
            dispatcherProvider.GetDispatcher().TryInvoke(() =>
            {
                // CheckFileExists is false so the user can type a new file name. CheckPathExists
                // still requires the folder to exist.
                SaveFileDialog dlg = new SaveFileDialog
                {
                    Filter = filter,
                    CheckFileExists = false,
                    CheckPathExists = true
                };
                // The preset name is applied only when one was given, so the dialog's default name
                // stays in place otherwise.
                if (!String.IsNullOrEmpty(fileName))
                {
                    dlg.FileName = fileName;
                }
                var owner = mainWindowContext.MainWindow;
                // ShowDialog returns bool?, and only true means the user confirmed. False and null
                // leave selectedFile null.
                if (dlg.ShowDialog(owner) == true)
                {
                    selectedFile = dlg.FileName;
                }
            });

            if(string.IsNullOrEmpty(selectedFile))
            {
                return FileDialogResult.NotSelected;
            }

            return new FileDialogResult
            {
                UserSelected = true,
                FileName = selectedFile
            };
        }

        public FileDialogResult ShowOpenFileDialog(string filter)
        {
            Guard.ThrowIfNullOrEmpty(filter, nameof(filter));
            string selectedFile = null;
            dispatcherProvider.GetDispatcher().TryInvoke(() =>
            {
                // Unlike the save dialog, this one requires the chosen file to exist.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Filter = filter,
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                var owner = mainWindowContext.MainWindow;
                if (dlg.ShowDialog(owner) == true)
                {
                    selectedFile = dlg.FileName;
                }
            });

            if (string.IsNullOrEmpty(selectedFile))
            {
                return FileDialogResult.NotSelected;
            }
            return new FileDialogResult
            {
                UserSelected = true,
                FileName = selectedFile
            };
        }
    }
}
