using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class IssueListView : UserControl, IIssueListView
{
    private IIssueListViewModel? viewModel;

    public IssueListView()
    {
        this.InitializeComponent();
    }

    public IIssueListViewModel? ViewModel
    {
        get => this.viewModel;
        set => this.SetViewModel(value);
    }

    /// <summary>
    /// The view model runs with no binding refresh, unlike the PIN and detail views.
    /// </summary>
    public void Run(NavigationContext context)
    {
        ViewModel?.Run(context);
    }

    /// <summary>
    /// Sets the field and the control's DataContext together so they always match.
    /// </summary>
    private void SetViewModel(IIssueListViewModel? viewModel)
    {
        this.viewModel = viewModel;
        this.DataContext = viewModel;
    }
}
