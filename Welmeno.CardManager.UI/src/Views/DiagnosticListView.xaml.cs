using System.Windows.Controls;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A dialog box that allows the user to view the results of card diagnostics (e.g. checking for the presence
    /// of illegal certificates on the card).
    /// </summary>
    public partial class DiagnosticListView : IDiagnosticListView, IScrollableView
    {
        #region Private Fields...

        /// <summary>
        /// Held in this field and mirrored into DataContext by SetViewModel.
        /// </summary>
        private IDiagnosticListViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs an instance of <see cref="DiagnosticListView"/>.
        /// </summary>
        public DiagnosticListView()
        {
            InitializeComponent();
        }

        #endregion

        #region IDiagnosticListView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="DiagnosticListView"/>.
        /// </summary>
        public IDiagnosticListViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Run is skipped when no view model has been set.
        /// </summary>
        public void Run(NavigationContext context)
        {
            ViewModel?.Run(context);
        }

        /// <summary>
        /// Sets the field and DataContext together so bindings follow the view model assigned.
        /// </summary>
        private void SetViewModel(IDiagnosticListViewModel viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        #endregion

        #region Implementation of IScrollableView

        /// <summary>
        /// Has no setter and no initializer, so it always returns the enum default.
        /// </summary>
        public ScrollBarVisibility VerticalScrollMode { get; }

        #endregion
    }
}
