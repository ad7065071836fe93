using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A WPF control that displays a card tag view.;
    /// </summary>
    public partial class ContentBaseView : IContentBaseView
    {
        #region Fields...
        
        private readonly IContentBaseViewModel viewModel;
        
        #endregion

        /// <summary>
        /// The view model is fixed at construction and cannot be replaced afterwards.
        /// </summary>
        public ContentBaseView(IContentBaseViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Sets LayoutRoot's DataContext directly as well as the control's own.
            LayoutRoot.DataContext = viewModel;
            this.viewModel = viewModel;
        }

        #region IContentBaseView Members...

        /// <summary>
        /// Gets the view model for <see cref="ContentBaseView"/>.
        /// </summary>
        public IContentBaseViewModel ViewModel => viewModel;

        #endregion
    }
}
