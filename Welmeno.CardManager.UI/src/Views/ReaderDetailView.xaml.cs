/*
 * Shows reader details bound to the view model. Each Run re-binds first, then passes the
 * navigation context to the view model.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class ReaderDetailView : UserControl, IReaderDetailView
{
    private IReaderDetailViewModel? viewModel;

    public ReaderDetailView()
    {
        InitializeComponent();
    }

    public IReaderDetailViewModel? ViewModel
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
    /// Setting DataContext to null and then back to the saved view model makes the bindings
    /// re-evaluate before Run starts.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IReaderDetailViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }
}
