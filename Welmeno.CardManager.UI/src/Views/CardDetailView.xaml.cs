using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A WPF dialog box that displays the content of a card.
    /// </summary>
    public partial class CardDetailView : ICardDetailView
    {
        #region Private Fields...

        private ICardDetailViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs an instance of <see cref="CardDetailView"/>.
        /// </summary>
        public CardDetailView()
        {
            InitializeComponent();
        }

        #endregion

        #region ICardDetailView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="CardDetailView"/>.
        /// </summary>
        public ICardDetailViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Forces a rebind first so the view shows the view model's current state before Run
        /// starts.
        /// </summary>
        public void Run(NavigationContext args)
        {
            ForceRevalidate();
            ViewModel?.Run(args);
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// Setting DataContext to null and back makes WPF re-evaluate every binding; assigning the
        /// same object alone would not.
        /// </summary>
        private void ForceRevalidate()
        {
            var temp = viewModel;
            SetViewModel(null);
            SetViewModel(ViewModel);
            ViewModel = temp;
        }

        /// <summary>
        /// The field and DataContext always change together.
        /// </summary>
        private void SetViewModel(ICardDetailViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }

        #endregion
    }
}
