/*
 * View that exposes its dialog view model typed as IDialogViewModel.
 */
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views;

public interface IDialogView : IView
{
    IDialogViewModel ViewModel { get; }
}
