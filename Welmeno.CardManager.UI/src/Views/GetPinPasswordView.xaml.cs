/*
 * Hosts the PIN entry dialog. The view model is bound through LayoutRoot rather than the control
 * itself, and the PIN stays in a PasswordBox. On each change the view passes itself to the view
 * model's HarvestPasswordCommand, which reads the PIN back through Password.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using ViewModels;

public partial class GetPinPasswordView : UserControl, IHavePassword, IDialogView<IGetPinPasswordViewModel>
{
    private IGetPinPasswordViewModel? viewModel;

    public GetPinPasswordView()
    {
      this.InitializeComponent();
    }

    public IGetPinPasswordViewModel? ViewModel
    {
        get => this.viewModel;
        set => this.SetViewModel(value);
    }

    private void SetViewModel(IGetPinPasswordViewModel? value)
    {
        this.viewModel = value;
        this.LayoutRoot.DataContext = value;
    }

    public SecureString Password => this.PinPasswordBox.SecurePassword;

    /// <summary>
    /// Hands each change to the view model's HarvestPasswordCommand, so its validator sees the PIN.
    /// </summary>
    private void PinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        (this.ViewModel as INamedCommandResolver)?.GetCommand("HarvestPasswordCommand").Execute(this);
    }

    /// <summary>
    /// Gives dialog code the typed view model through the non-generic interface; a null view model
    /// comes through as null.
    /// </summary>
    IDialogViewModel IDialogView.ViewModel => ViewModel;
}
