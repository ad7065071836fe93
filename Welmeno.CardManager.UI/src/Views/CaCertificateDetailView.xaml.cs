using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A dialog box that allows the user to view the details of a CA certificate and, if permitted, delete the certificate
    /// from the card.
    /// </summary>
    public partial class CaCertificateDetailView : ICaCertificateDetailView
    {
        #region Private Fields...

        private ICaCertificateDetailViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs an instance of <see cref="CaCertificateDetailView"/>.
        /// </summary>
        public CaCertificateDetailView()
        {
            InitializeComponent();
        }

        #endregion

        #region ICaCertificateDetailView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="CaCertificateDetailView"/>.
        /// </summary>
        public ICaCertificateDetailViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Rebinds the DataContext before running so bindings pick up the view model afresh.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ForceRevalidate();
            ViewModel?.Run(args);
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Clears and resets the DataContext to the same view model; dropping the null step would
        /// leave WPF seeing no change and skip the rebind.
        /// </summary>
        private void ForceRevalidate()
        {
            var temp = viewModel;
            SetViewModel(null);
            SetViewModel(ViewModel);
            ViewModel = temp;
        }

        /// <summary>
        /// Keeps the field and DataContext in step; every assignment goes through here.
        /// </summary>
        private void SetViewModel(ICaCertificateDetailViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }

        #endregion
    }
}
