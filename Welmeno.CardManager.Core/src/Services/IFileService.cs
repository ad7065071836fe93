/*
 * Asynchronous whole-file access: bytes in and out, plus a text write; every call accepts an
 * optional cancellation token that defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Reads and writes whole files; text is UTF-8.
    /// </summary>
    public interface IFileService
    {
        Task<byte[]> ReadFileAsync(string fileName, CancellationToken cancellationToken = default);

        Task WriteFileAsync(string fileName, byte[] byteContent, CancellationToken cancellationToken = default);

        Task WriteTextFileAsync(string fileName, string textContent, CancellationToken cancellationToken = default);
    }
}
