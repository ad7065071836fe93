/*
 * Main window abstraction: an enabled flag, its IMainWindowViewModel, and a method that shows a
 * content view.
 */
using System.Windows.Controls;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views;

public interface IMainWindow
{
    bool IsEnabled { get; set; }

    IMainWindowViewModel ViewModel { get; }

    void ShowContentView(UserControl view);
}
