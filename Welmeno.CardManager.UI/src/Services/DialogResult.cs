/*
 * Holds a dialog's view model together with the message-box result that the dialog closed with.
 */
using Welmeno.CardManager.ViewModels;
using System.Windows;

namespace Welmeno.CardManager.Services
{
    class DialogResult<T> : IDialogResult<T>, IDialogResult where T : IDialogViewModel
    {
        public T Model { get; set; }

        public MessageBoxResult Result { get; set; }
    }
}
