using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class UnblockPinView : UserControl, IChangePinView
{
    private IUnblockPinViewModel? viewModel;

    public UnblockPinView()
    {
        InitializeComponent();
    }

    public IUnblockPinViewModel? ViewModel
    {
        get => viewModel;
        set => SetViewModel(value);
    }
    /// <summary>
    /// Refreshes bindings before the run, so the unblock fields are validated again for the new
    /// context.
    /// </summary>
    public void Run(NavigationContext args)
    {
        ForceRevalidate();
        ViewModel?.Run(args);
    }

    /// <summary>
    /// Saves the view model, clears the data context, then assigns the view model back to force a
    /// full rebind.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IUnblockPinViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
