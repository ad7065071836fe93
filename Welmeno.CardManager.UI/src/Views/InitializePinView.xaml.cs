using System.ComponentModel;
using System.Windows;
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

    /// <summary>
    /// The PIN boxes listen to the view model set here.
    /// </summary>
    private void SetViewModel(IInitializePinViewModel? value)
    {
        if (this.PinInputs != null) this.PinInputs.PropertyChanged -= this.ViewModel_PropertyChanged;
        this.viewModel = value;
        this.DataContext = value;
        if (this.PinInputs != null) this.PinInputs.PropertyChanged += this.ViewModel_PropertyChanged;
    }

    /// <summary>
    /// The view model's class, which holds the PIN inputs.
    /// </summary>
    private InitializePinViewModel? PinInputs => this.viewModel as InitializePinViewModel;

    // PasswordBox.Password cannot be bound, so each box hands its value over as it changes.
    private void PinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.Pin = this.PinPasswordBox.Password;

    private void NewPinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin = this.NewPinPasswordBox.Password;

    private void NewPin2PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin2 = this.NewPin2PasswordBox.Password;

    /// <summary>
    /// A box hands over an empty string, never null, so a null input is the view model clearing it
    /// (in Run and after each attempt); its box is cleared too.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (this.PinInputs!.Pin == null) this.PinPasswordBox.Clear();
        if (this.PinInputs.NewPin == null) this.NewPinPasswordBox.Clear();
        if (this.PinInputs.NewPin2 == null) this.NewPin2PasswordBox.Clear();
    }
}
