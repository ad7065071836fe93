/*
 * Checks that ZipArchiveService.Compress names each entry by file name alone and keeps the order
 * of the given paths. It must also read a file that another stream still holds open for writing,
 * and skip paths that don't exist without failing.
 */
using System.IO.Compression;
using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

public class ZipArchiveServiceTests
{
    [Fact]
    public void LogFiles_AreZippedByName_EvenWhileOpenForWriting_AndMissingOnesSkipped()
    {
        var directory = Directory.CreateTempSubdirectory("core-zip-").FullName;
        try
        {
            var current = Path.Combine(directory, "cardmanager.log");
            var archived = Path.Combine(directory, "cardmanager_1.log");
            File.WriteAllText(archived, "old lines");
            // This stream stays open while Compress runs, so Compress must open the file with
            // sharing compatible with ReadWrite and Delete.
            using var writer = new StreamWriter(new FileStream(current, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
            writer.Write("current lines");
            writer.Flush();

            var zipped = new ZipArchiveService().Compress(new[] { current, archived, Path.Combine(directory, "missing.log") });

            using var archive = new ZipArchive(new MemoryStream(zipped));
            // Entry names carry no directory, and missing.log gets no entry.
            Assert.Equal(new[] { "cardmanager.log", "cardmanager_1.log" }, archive.Entries.Select(e => e.FullName));
            Assert.Equal("current lines", new StreamReader(archive.Entries[0].Open()).ReadToEnd());
            Assert.Equal("old lines", new StreamReader(archive.Entries[1].Open()).ReadToEnd());
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }
}
