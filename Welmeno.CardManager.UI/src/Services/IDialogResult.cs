/*
 * Dialog outcome as a MessageBoxResult; the generic form also exposes the dialog's view model,
 * constrained to IDialogViewModel.
 */
using Welmeno.CardManager.ViewModels;
using System.Windows;

namespace Welmeno.CardManager.Services
{
    public interface IDialogResult
    {
        MessageBoxResult Result { get; }
    }

    public interface IDialogResult<T> : IDialogResult where T : IDialogViewModel
    {
        T Model { get; }
    }
}
