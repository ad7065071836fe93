/*
 * Base dialog contract: a window title and a nullable IDialogViewHost that can close the window
 * with a MessageBoxResult.
 */
using System.Windows;
using Welmeno.CardManager.Views;

namespace Welmeno.CardManager.ViewModels;

public interface IDialogViewModel
{
    string WindowTitle { get; set; }
    IDialogViewHost? Host { get; set; }
}
