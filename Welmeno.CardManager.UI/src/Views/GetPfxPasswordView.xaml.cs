/*
 * Code-behind for a password dialog. Setting ViewModel stores it and makes it the DataContext of
 * LayoutRoot only, and the password is read on demand from the password box as a SecureString.
 */
using System.Security;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    public partial class GetPfxPasswordView : IHavePassword, IDialogView<IGetPfxPasswordViewModel>
    {
        public GetPfxPasswordView()
        {
            InitializeComponent();
        }

        private IGetPfxPasswordViewModel? viewModel;

        public IGetPfxPasswordViewModel ViewModel
        {
            get => viewModel;
            set => SetViewModel(value);
        }

        private void SetViewModel(IGetPfxPasswordViewModel value)
        {
            viewModel = value;
            LayoutRoot.DataContext = value;
        }
        public SecureString Password => PfxPasswordBox.SecurePassword;

        IDialogViewModel? IDialogView.ViewModel => viewModel;
    }
}
