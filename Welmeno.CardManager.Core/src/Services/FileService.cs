/*
 * Reads and writes whole files asynchronously as bytes or as UTF-8 text; the text methods convert
 * and delegate to the byte methods, passing the cancellation token through to the stream calls.
 */
using Castle.Core.Logging;
using Welmeno.Castle.Extensions.Aspects;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class FileService : IFileService
    {
        public ILogger Logger { get; set; }

        public FileService()
        {
            this.Logger = NullLogger.Instance;
        }

        [return: SkipLogging]
        public async Task<byte[]> ReadFileAsync(string fileName, [SkipLogging] CancellationToken cancellationToken)
        {            
            byte[] buffer;

            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {                
                // The buffer is sized from the length at open time, and the loop repeats because
                // one ReadAsync may return fewer bytes than asked; it stops when the buffer is
                // full or a read returns 0, so a file that shrinks meanwhile leaves zero bytes at
                // the end.
                buffer = new byte[fs.Length];

                int offset = 0;
                int read;
                while (offset < buffer.Length && (read = await fs.ReadAsync(buffer, offset, buffer.Length - offset, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    offset += read;
                }
            }
            
            return buffer;
        }

        [return: SkipLogging]
        public async Task<string> ReadTextFileAsync(string fileName, [SkipLogging] CancellationToken cancellationToken)
        {            
            var data = await this.ReadFileAsync(fileName, cancellationToken).ConfigureAwait(false);

            return Encoding.UTF8.GetString(data);
        }

        public async Task WriteFileAsync(string fileName, [SkipLogging] byte[] byteContent, [SkipLogging] CancellationToken cancellationToken)
        {            
            // FileMode.Create truncates an existing file, so the new content replaces it entirely.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                await fs.WriteAsync(byteContent, 0, byteContent.Length, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task WriteTextFileAsync(string fileName, [SkipLogging] string textContent, [SkipLogging] CancellationToken cancellationToken)
        {
            byte[] fileContent = Encoding.UTF8.GetBytes(textContent);

            await WriteFileAsync(fileName, fileContent, cancellationToken).ConfigureAwait(false);
        }
    }
}
