/*
 * View that exposes its IContentBaseViewModel on top of IView.
 */
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views;

public interface IContentBaseView : IView
{
    IContentBaseViewModel ViewModel { get; }
}
