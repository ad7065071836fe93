using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A dialog box that allows the user to view the content of a certificate.
    /// </summary>
    public partial class CertificateDetailView : ICertificateDetailView
    {
        #region Private Fields...

        private ICertificateDetailViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs and instance of <see cref="CertificateDetailView"/>.
        /// </summary>
        public CertificateDetailView()
        {
            InitializeComponent();
        }

        #endregion

        #region ICertificateDetailView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="CertificateDetailView"/>.
        /// </summary>
        public ICertificateDetailViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Rebinds before Run so bindings are refreshed even when the same view model is reused.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ForceRevalidate();
            ViewModel?.Run(args);
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Clearing DataContext then restoring it makes WPF rebuild all bindings; the temp copy
        /// keeps the original view model across the null step.
        /// </summary>
        private void ForceRevalidate()
        {
            var temp = viewModel;
            SetViewModel(null);
            SetViewModel(ViewModel);
            ViewModel = temp;
        }

        /// <summary>
        /// The field and DataContext are always set as a pair.
        /// </summary>
        private void SetViewModel(ICertificateDetailViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }

        #endregion
    }
}
