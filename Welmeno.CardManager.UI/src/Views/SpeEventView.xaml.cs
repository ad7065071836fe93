/*
 * Hosts the dialog view for an event, and binds its view model to LayoutRoot rather than to the
 * control itself.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using ViewModels;

public partial class SpeEventView : UserControl, IDialogView<ISpeEventViewModel>
{
    private ISpeEventViewModel? viewModel;

    public SpeEventView()
    {
      this.InitializeComponent();
    }

    public ISpeEventViewModel? ViewModel
    {
        get => this.viewModel;
        set => this.SetViewModel(value);
    }

    private void SetViewModel(ISpeEventViewModel? value)
    {
        this.viewModel = value;
        this.LayoutRoot.DataContext = value;
    }

    /// <summary>
    /// Gives dialog code the typed view model through the non-generic interface.
    /// </summary>
    IDialogViewModel IDialogView.ViewModel => ViewModel;
}
