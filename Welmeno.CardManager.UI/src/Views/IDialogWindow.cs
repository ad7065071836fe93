/*
 * Window abstraction for dialogs: an owner, modal and modeless showing, and the result the dialog
 * ended with. ShowContentView places a view, and canClose defaults to true.
 */
using System.Windows;
using System.Windows.Controls;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.Views;

public interface IDialogWindow
{
    Window? Owner { get; set; }

    bool? ShowDialog();

    void Show();

    void ShowContentView(UserControl view, bool canClose = true);

    MessageBoxResult SpecifiedDialogResult { get; }
}
