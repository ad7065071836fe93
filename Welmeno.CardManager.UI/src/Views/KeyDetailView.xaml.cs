/*
 * Shows key details bound to the view model, re-binding before each Run so the view model gets the
 * navigation context against fresh bindings.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class KeyDetailView : UserControl, IKeyDetailView
{
    private IKeyDetailViewModel? viewModel;

    public KeyDetailView()
    {
        InitializeComponent();
    }

    public IKeyDetailViewModel? ViewModel
    {
        get => viewModel;
        set => SetViewModel(value);
    }

    public void Run(NavigationContext args)
    {
        ForceRevalidate();
        ViewModel?.Run(args);
    }

    /// <summary>
    /// DataContext goes to null and back to the same view model, so every binding and its
    /// validation is evaluated again.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IKeyDetailViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
