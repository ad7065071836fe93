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
        /// Keeps the field and DataContext in step.
        /// </summary>
        private void SetViewModel(IChangePinViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }

        #endregion
    }
}
