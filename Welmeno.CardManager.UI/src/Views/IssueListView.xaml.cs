/*
 * Shows the issue list bound to its view model, and turns each issue message into text with links
 * once its TextBlock loads. Run passes the navigation context straight to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Extensions;
using Infrastructure;
using Services;
using Services.Issues;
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

    public void Run(NavigationContext context)
    {
        ViewModel?.Run(context);
    }

    private void SetViewModel(IIssueListViewModel? viewModel)
    {
        this.viewModel = viewModel;
        this.DataContext = viewModel;
    }

    /// <summary>
    /// Shows an issue's message with its {action} markup as links running the view model's named commands.
    /// </summary>
    private void IssueMessage_Loaded(object sender, RoutedEventArgs e)
    {
        // The sender is the message TextBlock inside an item template, so its DataContext is that
        // item's IssueResolveInfo.
        var textBlock = (TextBlock)sender;
        var message = ((IssueResolveInfo)textBlock.DataContext).Message;
        // The view model must also implement INamedCommandResolver, since the parsed links look up
        // their commands by name through it.
        textBlock.SetResourceTextItems(ServiceLocator.Instance.Resolve<IResourceTextService>().Parse(message), (INamedCommandResolver)ViewModel!);
    }
}
