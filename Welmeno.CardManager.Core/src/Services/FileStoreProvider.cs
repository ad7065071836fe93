/*
 * Builds the application's file stores by asking the service locator for an IFileStore with named
 * constructor arguments. The names directory and createDirectoryIfNotExists match FileStore's
 * constructor parameters, so renaming either parameter changes what the locator can supply. The
 * stores differ only in directory and whether it may be created.
 */
using Welmeno.CardManager.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;

namespace Welmeno.CardManager.Services
{
    public class FileStoreProvider : IFileStoreProvider
    {
        private readonly IServiceLocator serviceLocator;

        private readonly IAssemblyLocationProvider assemblyLocationProvider;

        public FileStoreProvider(IServiceLocator serviceLocator, IAssemblyLocationProvider assemblyLocationProvider)
        {
            Guard.ThrowIfNull(serviceLocator, nameof(serviceLocator));
            Guard.ThrowIfNull(assemblyLocationProvider, nameof(assemblyLocationProvider));

            this.serviceLocator = serviceLocator;
            this.assemblyLocationProvider = assemblyLocationProvider;
        }

        public IFileStore GetSystemStore()
        {
            // The system store points at the assembly location and never creates it, so if that
            // directory is missing every call on the store throws.
            var appDirectory = this.assemblyLocationProvider.GetLocation();

            var fileStoreParameters = new Dictionary<String, Object>
            {
                { "directory", appDirectory },
                { "createDirectoryIfNotExists", false },
            };

            // The as cast yields null rather than throwing if the locator returns something that
            // is not an IFileStore.
            return this.serviceLocator.Resolve(typeof(IFileStore), fileStoreParameters) as IFileStore;
        }

        public IFileStore GetUserStore()
        {
            var applicationDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var userDataDirectory = Path.Combine(applicationDataDirectory, "CardManager");
            // This gives a per-user path like <LocalApplicationData>\CardManager\ProIDApp, created
            // on first use.
            var appDataDirectory = Path.Combine(userDataDirectory, "ProIDApp");

            var fileStoreParameters = new Dictionary<String, Object>
            {
                { "directory", appDataDirectory },
                { "createDirectoryIfNotExists", true },
            };

            return this.serviceLocator.Resolve(typeof(IFileStore), fileStoreParameters) as IFileStore;
        }

        public IFileStore GetTempStore()
        {
            var applicationTempDirectory = Path.GetTempPath();
            var userTempDirectory = Path.Combine(applicationTempDirectory, "CardManager");
            var tempDirectory = Path.Combine(userTempDirectory, "ProIDApp");

            var fileStoreParameters = new Dictionary<String, Object>
            {
                { "directory", tempDirectory },
                { "createDirectoryIfNotExists", true }
            };

            return this.serviceLocator.Resolve(typeof(IFileStore), fileStoreParameters) as IFileStore;
        }

        public IFileStore GetLogStore()
        {
            // The log store uses the same temp subdirectory as GetTempStore, so log files and
            // temporary files share one folder.
            var applicationTempDirectory = Path.GetTempPath();
            var userTempDirectory = Path.Combine(applicationTempDirectory, "CardManager");
            var tempDirectory = Path.Combine(userTempDirectory, "ProIDApp");

            var fileStoreParameters = new Dictionary<String, Object>
            {
                { "directory", tempDirectory },
                { "createDirectoryIfNotExists", true }
            };

            return this.serviceLocator.Resolve(typeof(IFileStore), fileStoreParameters) as IFileStore;
        }
    }
}
