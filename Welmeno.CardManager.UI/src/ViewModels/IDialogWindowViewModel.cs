/*
 * Dialog window state: whether it may close, its title, and a method that places a UserControl as
 * its content.
 */
using System.Windows.Controls;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface IDialogWindowViewModel
{
    bool CanClose { get; set; }
    string WindowTitle { get; set; }

    void ShowContent(UserControl control);
}
