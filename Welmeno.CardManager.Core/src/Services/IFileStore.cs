namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// File access rooted in one directory; file names are taken relative to it.
    /// </summary>
    public interface IFileStore
    {
        string GetDirectory();

        bool Exists(string fileName);

        string ReadAllText(string fileName);

        void WriteAllText(string fileName, string content);
    }
}
