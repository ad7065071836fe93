using System.Windows.Input;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A WPF control that displays information about the application version, its
    /// license, and other related information.
    /// </summary>
    public partial class AboutApplicationView : IAboutApplicationView
    {
        #region Private Fields...

        private IAboutApplicationViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs and instance of <see cref="AboutApplicationView"/>.
        /// </summary>
        public AboutApplicationView()
        {
            InitializeComponent();
        }

        #endregion

        #region IAboutApplicationView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="AboutApplicationView"/>.
        /// </summary>
        public IAboutApplicationViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Does nothing when no view model has been set.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ViewModel?.Run(args);
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Sets the DataContext as well as the field, so bindings in the XAML follow whichever view
        /// model is assigned.
        /// </summary>
        private void SetViewModel(IAboutApplicationViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }

        #endregion
        /// <summary>
        /// Marks every routed command from either viewer as handled before it runs, so none of them
        /// has any effect inside this view.
        /// </summary>
        private void CommandManager_OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
