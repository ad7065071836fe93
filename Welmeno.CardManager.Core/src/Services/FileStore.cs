/*
 * Performs file operations on names taken relative to one configured directory. Every public call
 * first checks that directory: a missing one is created when the store was built with
 * createDirectoryIfNotExists, otherwise the call throws InvalidOperationException.
 */
using System;
using System.IO;

namespace Welmeno.CardManager.Services
{
    public class FileStore : IFileStore
    {
        private readonly String directory;

        private readonly Boolean createDirectoryIfNotExists;


        public FileStore(String directory, Boolean createDirectoryIfNotExists = false)
        {
            Guard.ThrowIfNullOrEmpty(directory, nameof(directory));

            this.directory = directory;
            this.createDirectoryIfNotExists = createDirectoryIfNotExists;
        }

        public String GetDirectory()
        {
            this.EnsureDirectoryExists();

            return this.directory;
        }

        public Boolean Exists(String fileName)
        {
            this.EnsureDirectoryExists();

            return File.Exists(this.CreateFullFileName(fileName));
        }

        public void Delete(String fileName)
        {
            // Deleting a file that does not exist does nothing; Exists also performs the directory
            // check.
            if (!this.Exists(fileName))
            {
                return;
            }

            File.Delete(this.CreateFullFileName(fileName));
        }

        public String ReadAllText(String fileName)
        {
            this.EnsureDirectoryExists();

            return File.ReadAllText(this.CreateFullFileName(fileName));
        }

        public void WriteAllText(String fileName, String content)
        {
            this.EnsureDirectoryExists();

            File.WriteAllText(this.CreateFullFileName(fileName), content);
        }

        public void AppendAllText(String fileName, String content)
        {
            this.EnsureDirectoryExists();

            File.AppendAllText(this.CreateFullFileName(fileName), content);
        }



        /// <summary>
        /// For example, directory C:\Data and name prefs.json give C:\Data\prefs.json.
        /// </summary>
        private String CreateFullFileName(String fileName) => Path.Combine(this.directory, fileName);

        private void EnsureDirectoryExists()
        {
            if (Directory.Exists(this.directory))
            {
                return;
            }

            if (this.createDirectoryIfNotExists)
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    // Any CreateDirectory failure, such as missing rights, is wrapped in
                    // InvalidOperationException with the original kept as inner exception.
                    throw new InvalidOperationException($"Could not create configuration directory {directory}: {ex.Message}", ex);
                }
            }
            else
            {
                throw new InvalidOperationException($"Configuration directory {directory} does not exist and could not be created");
            }
        }


    }
}
