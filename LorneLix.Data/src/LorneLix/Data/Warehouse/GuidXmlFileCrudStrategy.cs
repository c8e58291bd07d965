/*
 * Keeps each item as one XML file in a single root folder, named from the item's Guid, a double
 * underscore and a file-safe form of its name. Every operation first makes sure the root folder
 * exists, then finds an item's files by the Guid prefix. This means a renamed item is still found,
 * and files under older names are removed before a new one is written. Items that fail to load are
 * moved into a FailedToLoad subfolder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using lornelix.Diagnostics;
using LorneLix.Extensions.IO;

namespace LorneLix.Data.Warehouse
{
    public class GuidXmlFileCrudStrategy : ICrudStrategy
    {
        private string _rootPath;

        public static readonly string FILENAME_SEPARATOR = "__";
        public static readonly string FILENAME_FORMAT = "{0}{1}{2}.xml";
        public static readonly string FAILED_BACKUP_DIRECTORY = "FailedToLoad";

        public GuidXmlFileCrudStrategy(string path)
        {
            _rootPath = path;
        }

        /// <summary>
        /// Returns the folder's full path, creating the folder if needed, or logs and returns an
        /// empty string when checking or creating it throws.
        /// </summary>
        private string CreateDirectory(string directory)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            catch (Exception x)
            {
                GLog.Error(x, "[{0}] occurred while attempting to create the directory [{1}].", x.GetType().Name, directory);
                return string.Empty;
            }

            return Path.GetFullPath(directory);
        }

        public string GetFilePath(string directory, Guid id, string name)
        {
            //Cleanup the name
            var safeName = name.ToValidFileName();
            var fileName = string.Format(CultureInfo.InvariantCulture, FILENAME_FORMAT, id.ToString(), FILENAME_SEPARATOR, safeName);
            var path = Path.Combine(directory, fileName);

            // The limit counts the whole path. A 36-character Guid, the two-character separator
            // and ".xml" make 42 fixed characters plus the directory and a separator. Under
            // "C:\data" that is 50, leaving 205 for the name.
            if (path.Length <= 255)
            {
                return path;
            }

            // Only the name is shortened. E.g. a 300-character name under "C:\data" gives 350
            // characters, 95 over, so the name is cut to 205. Math.Max holds the length at zero
            // when the overrun is longer than the name.
            var numOfCharactersOver = path.Length - 255;
            var newLength = Math.Max(0, safeName.Length - numOfCharactersOver);

            //Remove chars
            safeName = safeName.Substring(0, newLength);
            fileName = string.Format(CultureInfo.InvariantCulture, FILENAME_FORMAT, id.ToString(), FILENAME_SEPARATOR, safeName);
            path = Path.Combine(directory, fileName);

            //We really shouldn't have to remove more, but in case.
            if (path.Length > 255)
            {
                // Reached only when the directory and the fixed parts alone exceed 255 characters.
                throw new PathTooLongException(string.Format("Path is too long ({0} characters): {1}", path.Length, path));
            }

            return path;
        }

        public TextWriter Create(Guid id, string name)
        {
            var directory = CreateDirectory(this._rootPath);
            var path = GetFilePath(directory, id, name);

            //Before overwriting remove any existing version. Otherwise we'll get name conflicts if the name changes.
            Delete(id);

            // The caller owns the returned writer and must dispose it to flush and close the file.
            return new StreamWriter(path);
        }

        private string GetFilePath(string directory, Guid id)
        {
            // Only ".xml" files directly in the root are considered; when several match, the first
            // one listed is used after a warning.
            var files = Directory.GetFiles(directory, string.Format("{0}{1}*.xml", id.ToString(), FILENAME_SEPARATOR), SearchOption.TopDirectoryOnly);

            if (files.Count() > 1)
            {
                GLog.Warning("More than one file exists matching GUID [{0}]", id);
            }

            return files.FirstOrDefault(); //May be NULL
        }

        public TextReader Read(Guid id)
        {
            var path = CreateDirectory(this._rootPath);
            var filePath = GetFilePath(path, id);

            if (filePath.IsNotNull())
            {
                // Returns null when no file exists, leaving the caller to handle a missing item.
                return new StreamReader(filePath);
            }

            return null;
        }

        public void Delete(Guid id)
        {
            var directory = CreateDirectory(this._rootPath);
            // This pattern has no extension, so every file with the Guid prefix is deleted, not
            // only XML. Errors from File.Delete reach the caller.
            var oldItemFiles = Directory.GetFiles(directory, string.Format("{0}{1}*", id.ToString(), FILENAME_SEPARATOR));

            foreach (var oldFile in oldItemFiles)
            {
                File.Delete(oldFile);
            }
        }

        public IEnumerable<Guid> GetAll()
        {
            var directory = CreateDirectory(this._rootPath);
            var results = new List<Guid>();

            //Search all XML files in the root level
            var files = Directory.GetFiles(directory, string.Format("*{0}*.xml", FILENAME_SEPARATOR), SearchOption.TopDirectoryOnly);

            foreach (var f in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(f);
                //Extract the guid
                var indexOfSeparator = fileName.IndexOf(FILENAME_SEPARATOR);
                // The search pattern guarantees the separator is present. A file whose prefix is
                // not a Guid is skipped.
                if (Guid.TryParse(fileName.Substring(0, indexOfSeparator), out var guid))
                {
                    // A file name with more than one separator still yields the text before the
                    // first one.
                    results.Add(guid);
                }
            }

            return results;
        }

        public void FailedToLoad(Guid id)
        {
            var directory = CreateDirectory(this._rootPath);
            var path = GetFilePath(directory, id);

            // The destination keeps the original file name inside the FailedToLoad folder, which
            // is created on demand.
            var newLocation = Path.Combine(CreateDirectory(Path.Combine(directory, FAILED_BACKUP_DIRECTORY)), Path.GetFileName(path) ?? string.Empty);

            try
            {
                // Copying and then deleting moves the file. File.Copy does not overwrite, so if
                // that name already exists in the backup folder the copy throws, the warning is
                // logged and the original stays in place.
                File.Copy(path, newLocation);
                File.Delete(path);
            }
            catch (Exception e)
            {
                GLog.Warning(e, "[{0}] occurred while attempting to backup an item that failed to load from [{1}] to [{2}]. Did not remove failed file.", e.GetType().Name, path, newLocation);
            }
        }
    }
}
