/*
 * Code-behind that keeps a view model and the control's DataContext in step, forwards Run to the
 * view model, and revalidates on every edit. A text change in the key or challenge box calls
 * ValidateInputs. That method gives both raw texts to the view model and stores the combined
 * result in IsValid. It then colours each box's border and either has the view model calculate the
 * answer or blanks the answer value.
 */
using System.Windows.Media;
using Welmeno.CardManager.Services;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views
{
    /// <summary>
    /// A WPF dialog box allowing the user to calculate an external authentication cryptogram for mutual authentication
    /// or unblock operations.
    /// </summary>
    public partial class AnswerCalculatorView : IAnswerCalculatorView
    {
        #region Private Fields...

        private IAnswerCalculatorViewModel viewModel;

        #endregion

        #region Public Constructors...

        /// <summary>
        /// Constructs and instance of <see cref="AnswerCalculatorView"/>.
        /// </summary>
        public AnswerCalculatorView()
        {
            InitializeComponent();
        }

        #endregion

        #region IAnswerCalculatorView Members...

        /// <summary>
        /// Gets or sets the view model for <see cref="AnswerCalculatorView"/>.
        /// </summary>
        public IAnswerCalculatorViewModel ViewModel
        {
            get { return viewModel; }
            set { SetViewModel(value); }
        }

        /// <summary>
        /// Explicit implementation, so a dialog host reaches the same view model through
        /// IDialogViewModel.
        /// </summary>
        IDialogViewModel IDialogView.ViewModel => ViewModel;

        #region Implementation of IRunnableView

        public void Run(NavigationContext context)
        {
            ViewModel?.Run(context);
        }

        #endregion
        #endregion

        #region Private Methods...

        private void SetViewModel(IAnswerCalculatorViewModel value)
        {
            viewModel = value;
            DataContext = value;
        }
        private void ValidateInputs()
        {
            bool isValid;
            bool keyValid;
            bool challengeValid;

            // The view model decides validity, and the two out flags report each field separately
            // so each border can be coloured on its own.
            isValid = viewModel.ValidateInputs(KeyValue.Text,
                                                          ChallengeValue.Text,
                                                          out keyValid, out challengeValid);

            viewModel.IsValid = isValid;



            // A box turns red only when it holds text that failed the check, so an empty,
            // untouched box stays black. Null text counts as empty because the lifted comparison
            // is false.
            if (KeyValue.Text?.Length > 0 && !keyValid)
            {
                KeyBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                KeyBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            }

            if (ChallengeValue.Text?.Length > 0 && !challengeValid)
            {
                ChallengeBorder.BorderBrush = new SolidColorBrush(Colors.Red);
            }
            else
            {
                ChallengeBorder.BorderBrush = new SolidColorBrush(Colors.Black);
            }
            // When the inputs are invalid the answer is cleared, so an answer from earlier inputs
            // is not left showing.
            if (viewModel.IsValid)
            {
                viewModel.CalculateAnswer(KeyValue.Text, ChallengeValue.Text);
            }
            else
            {
                viewModel.AnswerValue = string.Empty;
            }
        }
        #endregion

        private void KeyValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ValidateInputs();
        }

        private void ChallengeValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ValidateInputs();
        }
    }
}
