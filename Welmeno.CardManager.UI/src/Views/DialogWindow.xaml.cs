using System.Windows.Controls;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A dialog box that has no content of any interest. The actual content dialog is provided as an input
    /// to the constructor of this class (dependency injection).
    /// </summary>
    public partial class DialogWindow : IDialogWindow, IDialogViewHost
    {
        private readonly IDialogWindowViewModel viewModel;

        #region Public Constructors...

        /// <summary>
        /// The view model is fixed for the window's lifetime and is also the binding source for
        /// LayoutRoot.
        /// </summary>
        public DialogWindow(IDialogWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            LayoutRoot.DataContext = viewModel;
            this.viewModel = viewModel;
        }

        #endregion
        #region IDialogWindow Members...

        /// <summary>
        /// Gets or sets the result returned by the dialog.
        /// </summary>
        public System.Windows.MessageBoxResult SpecifiedDialogResult { get; private set; }

        /// <summary>
        /// CanClose is set first, because OnClosing cancels the close whenever CanClose is false.
        /// </summary>
        public void CloseWindow(System.Windows.MessageBoxResult result)
        {
            viewModel.CanClose = true;
            SpecifiedDialogResult = result;
            Close();
        }

        /// <summary>
        /// canClose decides whether the user may close the window before CloseWindow is called.
        /// </summary>
        public void ShowContentView(UserControl view, bool canClose = true)
        {
            Guard.ThrowIfNull(view, nameof(view));

            viewModel.CanClose = canClose;

            // Dialog content takes its title from its own view model and is given this window as
            // Host, so it can close the window itself.
            if (view is IDialogView dialogView)
            {
                viewModel.WindowTitle = dialogView.ViewModel.WindowTitle;
                dialogView.ViewModel.Host = this;
            }

            viewModel.ShowContent(view);
        }

        #endregion

        #region Overrides from Window

        /// <summary>
        /// Blocks every close, including the title bar button, while CanClose is false.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !viewModel.CanClose;
        }

        #endregion
    }
}
