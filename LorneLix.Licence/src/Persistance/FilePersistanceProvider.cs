/*
 * Stores the licence text encrypted in one file named after the program, in the given directory.
 * The path is fixed at construction. HasData, Load, Save and Delete each open or remove that file
 * on their own, with exclusive sharing while it is open. The dispose members give subclasses
 * override points for cleanup.
 */
using System;
using System.IO;
using Serilog;

namespace LorneLix.Licence.Persistance
{
    public class FilePersistanceProvider : IPersistanceProvider
    {
        private readonly ILogger _logger = Log.ForContext<FilePersistanceProvider>();

        const string grLicenseFileExtension = ".grlic";
        internal const string grLicenseEncryptionKey = "<licence-file-encryption-key>";

        private string licenceFilePath;

        private bool disposed;

        public FilePersistanceProvider(string path, string programName)
        {
            licenceFilePath = getLicenceFilePath(path, programName);
        }

        private string getLicenceFilePath(string path, string programName)
        {
            // For a path of "C:\Data" and a programName of "App" this gives "C:\Data\App.grlic".
            return Path.Combine(path, programName + grLicenseFileExtension);
        }

        public bool HasData
        {
            get
            {
                // OpenOrCreate makes an empty file when none exists, so the first check creates
                // the file and returns false.
                using (var fs = new FileStream(licenceFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                    return fs.Length > 0;
            }
        }

        public string Load()
        {
            _logger.Information("Loading licence file from '{0}'", licenceFilePath);
            string fileContents;
            // This can also create an empty file, whose empty contents are then handed to Decrypt.
            using (var fs = new FileStream(licenceFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
            using (var sr = new StreamReader(fs))
                fileContents = sr.ReadToEnd();

            return Encryption.Decrypt(fileContents, grLicenseEncryptionKey);
        }

        public void Save(string data)
        {
            // Encryption runs outside the try, so its exceptions reach the caller, while file
            // errors below are only logged.
            var contents = Encryption.Encrypt(data, grLicenseEncryptionKey);
            try
            {
                // FileMode.Create truncates any existing file, so the earlier contents are fully
                // replaced.
                using (var fs = new FileStream(licenceFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (var sw = new StreamWriter(fs))
                    sw.Write(contents);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error");
            }
        }

        public void Delete()
        {
            _logger.Information("Deleting licence file '{0}'", licenceFilePath);
            // File.Delete does not throw when the file is already absent.
            File.Delete(licenceFilePath);
        }

        public override string ToString()
        {
            return string.Format("FilePersistanceProvider: {0}", licenceFilePath);
        }

        protected void AssertNotDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(
                    typeof(LicenceManager).Name);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                    DisposeManagedResources();

                DisposeUnmanagedResources();
            }
            // Set even when already disposed, so a second Dispose call runs neither hook again.
            disposed = true;
        }

        protected virtual void DisposeManagedResources() { }

        protected virtual void DisposeUnmanagedResources() { }
    }
}
