/*
 * Shows the startup content bound to its view model. Each Run re-binds first and then hands the
 * navigation context to the view model.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class StartupContentView : UserControl, IStartupContentView
{
    private IStartupContentViewModel? viewModel;

    public StartupContentView()
    {
        InitializeComponent();
    }

    public IStartupContentViewModel? ViewModel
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
    /// Briefly clearing DataContext and restoring the same view model forces all bindings to
    /// refresh before the view model runs.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IStartupContentViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
