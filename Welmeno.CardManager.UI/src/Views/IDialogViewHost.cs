/*
 * Host that a dialog view model uses to close its window with a MessageBoxResult.
 */
using System.Windows;
using System.Windows.Controls;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Views;

public interface IDialogViewHost
{
    void CloseWindow(MessageBoxResult result);
}
