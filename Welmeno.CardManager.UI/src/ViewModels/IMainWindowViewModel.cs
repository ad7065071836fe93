/*
 * Main window state: the content view currently shown, busy and cancel-button flags, whether the
 * navigation tree is enabled, the card readers, and the selected tree item. It also holds the
 * IApplicationManager and an asynchronous RunAsync.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Welmeno.CardManager.ViewModels;

public interface IMainWindowViewModel
{
    /// <summary>
    /// Marked Obsolete, so any use of it raises a warning at build time.
    /// </summary>
    [System.Obsolete("Window title is set up automatically from ResourceDictionary")]
    string WindowTitle { get; }

    void ShowContent(UserControl control);

    IApplicationManager ApplicationManager { get; }

    UserControl ContentView { get; }

    bool IsBusy { get; }

    bool IsBusyCancelButtonVisible { get; }

    bool IsTreeViewEnabled { get; set; }

    IEnumerable<ReaderInfoViewModel> CardReaders { get; }

    INavigationTreeViewModel? TreeSelectedItem { get; set; }

    System.Threading.Tasks.Task RunAsync();
}
