namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Hands out the file stores of the application: its own folder, the user's data, temporary files and logs.
    /// </summary>
    public interface IFileStoreProvider
    {
        IFileStore GetSystemStore();

        IFileStore GetUserStore();

        IFileStore GetLogStore();
    }
}
