/*
 * Packs a list of files into an in-memory ZIP archive and returns its bytes. Each entry is named
 * by the file name alone, missing paths are skipped, and a failure on one file is logged as a
 * warning while the remaining files are still added.
 */
using Castle.Core.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Welmeno.CardManager.Services
{
    public class ZipArchiveService : IZipArchiveService
    {
        public ILogger Logger { get; set; }

        public ZipArchiveService()
        {
            this.Logger = NullLogger.Instance;
        }

        public byte[] Compress(IEnumerable<string> filePaths)
        {
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives disposal of the archive; the
                // archive writes its central directory when disposed, which is why the bytes are
                // taken only after this block.
                using (ZipArchive zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    foreach (var filePath in filePaths)
                    {
                        try
                        {
                            if (File.Exists(filePath))
                            {
                                this.AddZipEntryAlternative(zipArchive, filePath);
                            }
                        }

                        catch (Exception ex)
                        {
                            this.Logger.Warn($"Chyba při vkládání souboru {filePath} do ZIPu: {ex.Message}", ex);
                        }
                    }
                }

                memoryStream.Seek(0, SeekOrigin.Begin);

                return memoryStream.ToArray();
            }
        }

        private void AddZipEntry(ZipArchive archive, string filePath)
        {
            archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
        }

        private void AddZipEntryAlternative(ZipArchive archive, string filePath)
        {
            // The share flags let the file be opened while other handles hold it open for writing
            // or deletion.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                using (var zipEntryStream = archive.CreateEntry(Path.GetFileName(filePath)).Open())
                {
                    fileStream.CopyTo(zipEntryStream);
                }
            }

        }
    }
}
