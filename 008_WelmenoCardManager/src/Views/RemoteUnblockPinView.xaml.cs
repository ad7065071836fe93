using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class RemoteUnblockPinView : UserControl, IRemoteUnblockPinView
{
    private IRemoteUnblockPinViewModel? viewModel;

    public RemoteUnblockPinView()
	{
        InitializeComponent();
    }

    public IRemoteUnblockPinViewModel? ViewModel
    {
        get => viewModel;
        set => SetViewModel(value);
    }

    /// <summary>
    /// Refreshes bindings before running, so the new context is validated from a clean state.
    /// </summary>
    public void Run(NavigationContext args)
    {
        ForceRevalidate();
        ViewModel?.Run(args);
    }

    /// <summary>
    /// Saves the view model, nulls the data context, and sets the view model back through the
    /// property to force WPF to rebind.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IRemoteUnblockPinViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
