using System.Windows;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Message boxes with an owner given as a Window or as a dialog view host.
    /// </summary>
    public interface IDialogBoxService
    {
        /// <summary>
        /// The default result is the button chosen by default.
        /// </summary>
        MessageBoxResult Show(
            Window owner,
            string messageText, 
            MessageBoxButton button, 
            MessageBoxImage icon,
            MessageBoxResult defaultResult);

        /// <summary>
        /// No button is chosen by default; without a button and an image it shows OK and the information icon.
        /// </summary>
        MessageBoxResult Show(Window owner, string messageText, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage messageBoxImage = MessageBoxImage.Information);
        
        MessageBoxResult Show(
            Views.IDialogViewHost owner,
            string messageText, 
            MessageBoxButton button, 
            MessageBoxImage icon,
            MessageBoxResult defaultResult);

        /// <summary>
        /// Shows the text as an error message.
        /// </summary>
        void ShowError(Window owner, string errorText);
        void ShowError(Views.IDialogViewHost owner, string errorText);
    }
}
