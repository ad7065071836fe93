/*
 * Shows PIN details bound to the view model. Each Run first re-binds and then hands the navigation
 * context to the view model. Each info text's TextBlock renders its markup as links once it loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welmeno.CardManager.Views;

using Extensions;
using Infrastructure;
using Services;
using ViewModels;

public partial class PinDetailView : UserControl, IPinDetailView
{
    private IPinDetailViewModel? viewModel;

    public PinDetailView()
    {
        InitializeComponent();
    }

    public IPinDetailViewModel? ViewModel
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
    /// Clears DataContext and then restores the saved view model, so bindings and validation rules
    /// re-run against it on every Run.
    /// </summary>
    private void ForceRevalidate()
    {
        var vm = viewModel;
        SetViewModel(null);
        SetViewModel(ViewModel);
        ViewModel = vm;
    }

    private void SetViewModel(IPinDetailViewModel? value)
    {
        this.viewModel = value;
        this.DataContext = value;
    }

    /// <summary>
    /// Shows a PIN info text with its {action} markup as links running the view model's Navigate* commands.
    /// </summary>
    private void InfoText_Loaded(object sender, RoutedEventArgs e)
    {
        var textBlock = (TextBlock)sender;
        var text = ((PinInfoText)textBlock.DataContext).Text;
        // The sender's DataContext is a PinInfoText item, and the view model must implement
        // INamedCommandResolver to resolve the link commands.
        textBlock.SetResourceTextItems(ServiceLocator.Instance.Resolve<IResourceTextService>().Parse(text), (INamedCommandResolver)ViewModel!);
    }
}
