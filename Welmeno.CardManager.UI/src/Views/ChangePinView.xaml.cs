using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A WPF control that allows the user to change the passwords/pins
    /// on their card.
    /// </summary>
    public partial class ChangePinView : IChangePinView
    {
        #region Private Fields...

        private IChangePinViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs an instance of <see cref="ChangePinView"/>.
        /// </summary>
        public ChangePinView()
        {
            InitializeComponent();
        }

        #endregion

        #region IChangePinView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="ChangePinView"/>.
        /// </summary>
        public IChangePinViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Rebinds and then runs; Run is skipped when no view model is set.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ForceRevalidate();
            ViewModel?.Run(args);
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// The null step is needed because setting DataContext to the object it already holds
        /// raises no change and refreshes no binding.
        /// </summary>
        private void ForceRevalidate()
        {
            var temp = viewModel;
            SetViewModel(null);
            SetViewModel(ViewModel);
            ViewModel = temp;
        }

        /// <summary>
        /// Keeps the field and DataContext in step, and the PIN boxes listening to the view model.
        /// </summary>
        private void SetViewModel(IChangePinViewModel value)
        {
            if (PinInputs != null) PinInputs.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel = value;
            DataContext = value;
            if (PinInputs != null) PinInputs.PropertyChanged += ViewModel_PropertyChanged;
        }

        #endregion

        #region PIN Boxes...

        /// <summary>
        /// The view model's class, which holds the PIN inputs and the boxes' key checks.
        /// </summary>
        private ChangePinViewModel PinInputs => viewModel as ChangePinViewModel;

        // PasswordBox.Password cannot be bound, so each box hands its value over as it changes.
        private void PinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => PinInputs?.Pin = PinPasswordBox.Password;

        private void NewPinPasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => PinInputs?.NewPin = NewPinPasswordBox.Password;

        private void NewPin2PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) => PinInputs?.NewPin2 = NewPin2PasswordBox.Password;

        private void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => PinInputs?.ValidatePinInputValue(sender, e);

        private void PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e) => PinInputs?.DisableWhiteKeys(sender, e);

        /// <summary>
        /// A box hands over an empty string, never null, so a null input is the view model clearing
        /// it (in Run and after each attempt); its box is cleared too.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PinInputs.Pin == null) PinPasswordBox.Clear();
            if (PinInputs.NewPin == null) NewPinPasswordBox.Clear();
            if (PinInputs.NewPin2 == null) NewPin2PasswordBox.Clear();
        }

        #endregion
    }
}
