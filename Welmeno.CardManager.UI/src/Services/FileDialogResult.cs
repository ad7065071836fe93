/*
 * Carries the outcome of a file dialog: whether the user confirmed and which path was chosen.
 */
namespace Welmeno.CardManager.Services
{
    public class FileDialogResult
    {
        public bool UserSelected { get; set; }

        public string FileName { get; set; }

        public override string ToString() => $"{{UserSelected={UserSelected},FileName={FileName}}}";

        /// <summary>
        /// FileDialogService hands this one shared instance to every caller when no file was
        /// chosen.
        /// </summary>
        public static FileDialogResult NotSelected = new FileDialogResult()
        {
            UserSelected = false,
            FileName = null
        };
    }
}
