/*
 * Save and open file dialogs by filter; save takes an optional initial file name.
 */
namespace Welmeno.CardManager.Services
{
    public interface IFileDialogService
    {
        FileDialogResult ShowSaveFileDialog(string filter, string fileName = null);
        FileDialogResult ShowOpenFileDialog(string filter);
    }
}
