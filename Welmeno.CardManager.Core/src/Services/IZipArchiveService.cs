using System.Collections.Generic;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Packs files into a zip archive held in memory.
    /// </summary>
    public interface IZipArchiveService
    {
        byte[] Compress(IEnumerable<string> filePaths);
    }
}
