using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class InitializePinView : UserControl, IInitializePinView
{
    private IInitializePinViewModel? viewModel;

    public InitializePinView()
    {
        InitializeComponent();
    }

    public IInitializePinViewModel? ViewModel
    {
        get => viewModel;
        set => SetViewModel(value);
    }

    /// <summary>
    /// Bindings are refreshed before the view model runs, so validation reflects the new navigation
    /// context.
    /// </summary>
    public void Run(NavigationContext args)
    {
        ForceRevalidate();
        ViewModel?.Run(args);
    }

    /// <summary>
    /// Saves the view model, clears the data context, then assigns it again through the property so
    /// that WPF re-evaluates every binding.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IInitializePinViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
