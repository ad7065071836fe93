/*
 * Code-behind for the user preferences view: assigning ViewModel also makes it the DataContext, so
 * bindings and code see the same instance, and Run forwards the navigation context to that view
 * model.
 */
using System.Windows.Controls;
using Welmeno.CardManager.ViewModels;

using IDialogView = Welmeno.CardManager.Views.IDialogView;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// Interaction logic for UserPreferencesView.xaml
    /// </summary>
    public partial class UserPreferencesView : UserControl, IUserPreferencesView
    {
        private IUserPreferencesViewModel viewModel;

        public UserPreferencesView()
        {
            this.InitializeComponent();
        }

        public IUserPreferencesViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                SetViewModel(value);
            }
        }

        public void Run(Services.NavigationContext context)
        {
            // Does nothing when no view model has been assigned yet.
            ViewModel?.Run(context);
        }

        IDialogViewModel IDialogView.ViewModel
        {
            // Explicit implementation that returns the same instance through the dialog-view
            // interface.
            get { return ViewModel; }
        }

        private void SetViewModel(IUserPreferencesViewModel value)
        {
            this.viewModel = value;
            // A null value clears both the field and the DataContext.
            this.DataContext = value;
        }
    }
}
