using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welmeno.CardManager.Views;

using Services;
using ViewModels;

public partial class UnblockPinView : UserControl, IChangePinView
{
    private IUnblockPinViewModel? viewModel;

    public UnblockPinView()
    {
        InitializeComponent();
    }

    public IUnblockPinViewModel? ViewModel
    {
        get => viewModel;
        set => SetViewModel(value);
    }
    /// <summary>
    /// Refreshes bindings before the run, so the unblock fields are validated again for the new
    /// context.
    /// </summary>
    public void Run(NavigationContext args)
    {
        ForceRevalidate();
        ViewModel?.Run(args);
    }

    /// <summary>
    /// Saves the view model, clears the data context, then assigns the view model back to force a
    /// full rebind.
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
    private void SetViewModel(IUnblockPinViewModel? value)
    {
        if (this.PinInputs != null) this.PinInputs.PropertyChanged -= this.ViewModel_PropertyChanged;
        this.viewModel = value;
        this.DataContext = value;
        if (this.PinInputs != null) this.PinInputs.PropertyChanged += this.ViewModel_PropertyChanged;
    }

    /// <summary>
    /// The view model's class, which holds the PIN inputs and the boxes' key checks.
    /// </summary>
    private UnblockPinViewModel? PinInputs => this.viewModel as UnblockPinViewModel;

    // PasswordBox.Password cannot be bound, so each box hands its value over as it changes.
    private void UnblockByPinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.UnblockByPin = this.UnblockByPinPasswordBox.Password;

    private void NewPinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin = this.NewPinPasswordBox.Password;

    private void NewPin2PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => this.PinInputs?.NewPin2 = this.NewPin2PasswordBox.Password;

    private void UnblockByPinPasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => this.PinInputs?.ValidateUnblockedByPinTextInput(sender, e);

    private void NewPinPasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => this.PinInputs?.ValidateNewPinTextInput(sender, e);

    private void PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e) => this.PinInputs?.DisableWhiteKeys(sender, e);

    /// <summary>
    /// A box hands over an empty string, never null, so a null input is the view model clearing it
    /// (in Run and after each attempt); its box is cleared too.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (this.PinInputs!.UnblockByPin == null) this.UnblockByPinPasswordBox.Clear();
        if (this.PinInputs.NewPin == null) this.NewPinPasswordBox.Clear();
        if (this.PinInputs.NewPin2 == null) this.NewPin2PasswordBox.Clear();
    }
}
