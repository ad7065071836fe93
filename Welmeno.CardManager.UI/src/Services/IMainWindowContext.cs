/*
 * Shared main-window state that view models read and change: the window and its native handle,
 * busy and view flags, the navigation tree with its selection and refresh state, the card readers,
 * and a dialog wait event. Change notification comes through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Services
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable UnusedMemberInSuper.Global
    public interface IMainWindowContext : INotifyPropertyChanged
    {
        Window MainWindow { get; }
        
        /// <summary>
        /// Represents native IntPtr handle for main window
        /// </summary>
        nint MainWindowHandle { get; }

        IWaitEvent DialogWaitEvent { get; set; }

        void WaitForDialogClose();

        bool IsBusy { get; }

        bool IsStandardView { get; }

        bool IsTreeViewEnabled { get; set; }

        Task RefreshTree(bool readCardInfo, string navigationId = null, bool isCancellable = false);

        INavigationTreeViewModel TreeSelectedItem { get; set; }

        TreeRefreshState TreeRefreshState { get; }

        IEnumerable<ReaderInfoViewModel> CardReaders { get; }

        INavigationTreeViewModel FindItemByNavigationId(string navigationId);

        /// <summary>
        /// The returned IBusyIndicator is IDisposable, so a caller can hold it in a using block for
        /// the busy period; message and cancellability default to null and false.
        /// </summary>
        IBusyIndicator ShowBusyIndicator(string message = null, bool isCancellable = false);

        Task RefreshProperties(CardInfoViewModel viewModel);
    }
    // ReSharper restore UnusedMemberInSuper.Global
}
