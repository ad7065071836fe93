using System.ComponentModel;
using System.Windows;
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

    /// <summary>
    /// The PIN boxes listen to the view model set here.
    /// </summary>
    private void SetViewModel(IRemoteUnblockPinViewModel? value)
    {
        if (this.PinInputs != null) this.PinInputs.PropertyChanged -= this.ViewModel_PropertyChanged;
        this.viewModel = value;
        this.DataContext = value;
        if (this.PinInputs != null) this.PinInputs.PropertyChanged += this.ViewModel_PropertyChanged;
    }

    /// <summary>
    /// The view model's class, which holds the PIN inputs.
    /// </summary>
    private RemoteUnblockPinViewModel? PinInputs => this.viewModel as RemoteUnblockPinViewModel;

    // PasswordBox.Password cannot be bound, so each box hands its value over as it changes.
    private void NewPinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin = this.NewPinPasswordBox.Password;

    private void NewPin2PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin2 = this.NewPin2PasswordBox.Password;

    /// <summary>
    /// A box hands over an empty string, never null, so a null input is the view model clearing it
    /// (in Run and after each attempt); its box is cleared too.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (this.PinInputs!.NewPin == null) this.NewPinPasswordBox.Clear();
        if (this.PinInputs.NewPin2 == null) this.NewPin2PasswordBox.Clear();
    }
}
