/*
 * Generic dialog view whose ViewModel property hides the base property and returns the concrete
 * view model type T.
 */
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views;

public interface IDialogView<T> : IDialogView where T: IDialogViewModel
{
    new T ViewModel { get; }
}
