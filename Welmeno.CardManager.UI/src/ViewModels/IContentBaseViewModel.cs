/*
 * View model for a host view with a title, a title image and a replaceable UserControl set through
 * ShowContent.
 */
using System.Windows.Controls;

namespace Welmeno.CardManager.ViewModels;

public interface IContentBaseViewModel : IViewModel
{
    string ViewTitle { get; }
    string TitleImage { get; }
    UserControl ContentView { get; }
    void ShowContent(UserControl control);
}
