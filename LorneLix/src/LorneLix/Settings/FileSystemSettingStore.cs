/*
 * Stores each setting as one file inside a folder per category, named from the key id and the
 * setting name, e.g. '45__ModelSettings.grs' in the folder for the category id. Writing needs a
 * lock. GetLock opens or creates the file for write-only access with read sharing and records a
 * token in _locks, and GetStreamForWriting hands back that token's stream. AddSetting and
 * UpdateSetting write through the base class and then rename the file to include the current name.
 * Disposing the token closes the stream and removes it from _locks. A file that GetLock newly
 * created stays hidden from readers until AddSetting clears the token's flag, and every access to
 * _locks is serialised by locking the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using lornelix.Diagnostics;
using lornelix.Extensions.IO;
using lornelix.Settings.Configuration;
using lornelix.Settings.Exceptions;

namespace lornelix.Settings
{
    /// <summary>
    /// Stores settings on the file system.
    /// 
    /// Separated by category.
    /// Filename includes key and setting name in the form:
    ///   FORMAT - "{0}{1}{2}.{3}"  = ID__NAME.EXT
    /// Example: FILE - "45__ModelSettings.grs"
    /// </summary>
    public class FileSystemSettingStore : StreamSettingStore
    {
        public const string DefaultFileExtension = "grs";
        /// <summary>
        /// Keyed by the non-generic key so that tokens of any T share one map. An entry lives from
        /// GetLock until its token is disposed, and every read or change of it happens inside
        /// lock(_locks).
        /// </summary>
        private readonly Dictionary<ISettingKey, IFileSettingLockToken> _locks = new Dictionary<ISettingKey, IFileSettingLockToken>();
        private readonly string _fileExtension;
        private readonly string _rootPath;
        public static readonly string FileNameSeparator = "__";
        public static readonly string FileNameFormat = "{0}{1}{2}.{3}";
        public static readonly string FailedBackupDirectory = "FailedToLoad";

        /// <summary>
        /// AssertCorrectPermissions compares by reference against this exact instance, so it is the
        /// only security information the store accepts.
        /// </summary>
        private static readonly lornelix.Security.ISecurityInformation PrivateFilePermissions = new lornelix.Security.UserIndependentSecurityInformation(true, true, true, false);
        /// <summary>
        /// Upper bound, in characters, on the full path that GetFilePath(directory, name) will
        /// return.
        /// </summary>
        private const int MaxPathLength = 255;


        public FileSystemSettingStore(string rootPath, Func<string> getUserId, ISystemClock systemClock, ISettingStoreConfiguration config)
            : this(rootPath, Environment.MachineName, getUserId, systemClock, config, DefaultFileExtension)
        {
        }

        public FileSystemSettingStore(string rootPath, Func<string> getUserId, ISystemClock systemClock, ISettingStoreConfiguration config, string fileExtension)
            : this(rootPath, Environment.MachineName, getUserId, systemClock, config, fileExtension)
        {
        }

        public FileSystemSettingStore(string rootPath, string machine, Func<string> getUserId, ISystemClock systemClock, ISettingStoreConfiguration config, string fileExtension)
            : base(machine, getUserId, systemClock, config)
        {
            _rootPath = rootPath;
            _fileExtension = fileExtension;
        }


        /// <summary>
        /// When the stored setting has no name, the name is recovered from the file name after the
        /// first separator, e.g. '45__ModelSettings.grs' gives 'ModelSettings'. If the stream is
        /// not a FileStream, the setting is returned unchanged.
        /// </summary>
        protected override ISetting<T> GetSettingFromStream<T>(ISettingKey<T> key, Stream stream)
        {
            ISetting<T> readSetting = base.GetSettingFromStream(key, stream);
            if(String.IsNullOrWhiteSpace(readSetting.Name))
            {
                var fileStream = stream as FileStream;
                //File stream should always be non-null when this method is called in this class.
                if(fileStream != null)
                {
                    var name = CreateNameFromFilePath(fileStream.Name);
                    return readSetting.WithNewName(name);
                }
            }
            return readSetting;
        }

        protected override Stream GetStreamForReading<T>(ISettingKey<T> key)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            var fileName = GetFilePath(key);
            // A missing file is reported as a missing setting instead of letting File.Open throw
            // FileNotFoundException.
            if(!File.Exists(fileName))
            {
                throw new SettingNotFoundException(key);
            }

            lock(_locks)
            {
                //when requesting read-only stream for newly created setting we want to respond as if it wasnt there
                if(_locks.TryGetValue(key, out var fileStream))
                {
                    // The flag is cleared only by AddSetting, after the first save has been
                    // written and the file renamed.
                    if(fileStream.FileWasCreatedByLock)
                    {
                        throw new SettingNotFoundException(key);
                    }
                }
            }

            //open file for reading only while it is locked by other process even if we are asked for read/write stream
            //this allows other processes read settings that are being saved as break them
            return File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Only a key with a live token from GetLock can be written. The token's own stream is
        /// returned, so all writes go through the handle GetLock opened. Without a token,
        /// SettingLockNotHeldException is thrown.
        /// </summary>
        protected override Stream GetStreamForWriting<T>(ISettingKey<T> key)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock(_locks)
            {
                if(_locks.TryGetValue(key, out var fileStream))
                {
                    return fileStream.Stream;
                }
            }

            throw new SettingLockNotHeldException(key);
        }

        protected override List<ISettingKey<T>> GetSettingKeysForCategory<T>(ISettingCategory<T> category)
        {
            if(category == null)
            {
                throw new ArgumentNullException("category");
            }

            var found = new HashSet<ISettingKey<T>>();
            // Lists only top-level files of the category folder, whatever their extension. They
            // are sorted, so when two files share a key id the first in sorted order wins, the
            // same choice GetFilePath makes. The folder is created if absent, so an unknown
            // category yields an empty list.
            foreach (var settingFile in Directory.GetFiles(CreateDirectory(_rootPath, category.Id)).OrderBy(f => f))
            {
                try
                {
                    var key = CreateKeyFromFilePath(category, settingFile);
                    // Duplicate detection relies on the key type's equality; later duplicates are
                    // logged and skipped.
                    if (found.Contains(key))
                    {
                        GLog.Warning("Found dupplicate key '{0}'.  Ignoring setting file '{1}'", key, settingFile);
                        continue;
                    }
                    found.Add(key);
                }
                catch (SettingNotFoundException)
                {
                }
            }
            return found.ToList();
        }

        private static ISettingKey<T> CreateKeyFromFilePath<T>(ISettingCategory<T> category, string filePath)
        {
            if(category == null)
            {
                throw new ArgumentNullException("category");
            }

            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            // Splitting '45__ModelSettings' on the separator gives '45' as the id, and the unnamed
            // '45.grs' that GetLock creates also yields '45'. Empty pieces are dropped, so a name
            // made only of separators leaves no parts and the whole file name becomes the id.
            var parts = fileName.Split(new[] {FileNameSeparator}, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 0 ? new SettingKey<T>(category, fileName) : new SettingKey<T>(category, parts[0]);
        }

        private static string CreateNameFromFilePath(string filePath)
        {
            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            var fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            var index = fileName.IndexOf(FileNameSeparator, StringComparison.Ordinal);
            // Takes everything after the first separator, so '45__My__Name' gives 'My__Name'; a
            // name with no separator is returned whole.
            return (index <0) ? fileName : fileName.Substring(index + FileNameSeparator.Length);
        }

        protected override lornelix.Security.ISecurityInformation DefaultSecurityInformation
        {
            get { return PrivateFilePermissions; }
        }



        /// <summary>
        /// Because of ReferenceEquals, an equal but separate security information object is still
        /// rejected.
        /// </summary>
        private void AssertCorrectPermissions(lornelix.Security.ISecurityInformation securityInformation)
        {
            //Only allow this format to have store settings 
            if(!ReferenceEquals(securityInformation, PrivateFilePermissions))
            {
                throw new NotSupportedException(
                    string
                        .Format(
                            CultureInfo.InvariantCulture,
                            "{0} does not support modified permissions.",
                            GetType().Name));
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public override ISettingLockToken<T> GetLock<T>(ISettingKey<T> key)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock(_locks)
            {
                 var filePath = GetFilePath(key);

                // Write-only access with read sharing lets GetStreamForReading open the file while
                // the lock is held. isNewFile records whether this call created the file, which
                // keeps the file hidden from readers.
                var stream = OpenFile(filePath, FileAccess.Write, FileShare.Read, out var isNewFile);

                var lockInfo = GetNewSettingLockInfo();
                // The token's dispose callback removes this key from _locks, so disposing the
                // token is what releases the lock.
                var lockToken = new FileSettingLockToken<T>(key, stream, lockInfo, isNewFile, () => ReleaseLock(key));
                // A key can hold only one token: Dictionary.Add throws if the key is already
                // present.
                _locks.Add(key, lockToken);
                return lockToken;
            }
        }

        /// <summary>
        /// Opens an existing file first and creates one only when none is found. If creating fails
        /// with an IOException, such as when the file appears between the two calls, the whole
        /// attempt repeats. With the default retryCount of 3, that allows up to four attempts
        /// before the last error is rethrown.
        /// </summary>
        private FileStream OpenFile(string filePath, FileAccess access, FileShare shareout, out bool isNewFile, int retryCount = 3)
        {
            isNewFile = false;
            try
            {
                return File.Open(filePath, FileMode.Open, access, shareout);
            }
            catch (FileNotFoundException)
            {
                try
                {
                    var stream = File.Open(filePath, FileMode.CreateNew, access, shareout);
                    // Set only after CreateNew succeeds; a retry that ends up opening an existing
                    // file leaves it false.
                    isNewFile = true;
                    return stream;
                }
                catch (IOException)
                {
                    if (retryCount > 0)
                    {
                        return OpenFile(filePath, access, shareout, out isNewFile, retryCount - 1);
                    }
                    throw;
                }
            }
        }

        protected void ReleaseLock<T>(ISettingKey<T> key)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock(_locks)
            {
                // A key that is absent is simply ignored, so the release callback running more
                // than once does no harm.
                if(_locks.ContainsKey(key))
                {
                    _locks.Remove(key);
                }
            }
        }

        protected override void AddSetting<T>(ISetting<T> setting)
        {
            if(setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            // Runs under lock(_locks) so the key cannot leave _locks between the write and the
            // rename. Without a token, the indexer below throws KeyNotFoundException before
            // anything is written.
            lock(_locks)
            {
                //must have a lock token already if inserting setting 
                var lockToken = _locks[setting.Key];
                AssertCorrectPermissions(setting.SecurityInformation);
                base.AddSetting(setting);
                // Uses the name just saved, e.g. key 45 with the name 'ModelSettings' turns
                // '45.grs' into '45__ModelSettings.grs'.
                RenameFileToIncludeName(lockToken.Stream, setting);
                // From here on, GetStreamForReading no longer treats the file as missing.
                lockToken.FileWasCreatedByLock = false;
            }
        }


        private string GetFilename(ISettingKey key, string name)
        {
            // Builds 'id__name.ext' with the name passed through ToValidFileName.
            // RenameFileToIncludeName strips the extension again and passes the rest to
            // GetFilePath(directory, name), which adds it back and checks the length.
            return String.Format(CultureInfo.InvariantCulture, FileNameFormat, key.Id, FileNameSeparator, name.ToValidFileName(), _fileExtension);
        }

        private void RenameFileToIncludeName<T>(FileStream stream, ISetting<T> setting)
        {
            var fullName = System.IO.Path.GetFullPath(stream.Name);
            var directory = System.IO.Path.GetDirectoryName(fullName);
            var name = System.IO.Path.GetFileNameWithoutExtension(GetFilename(setting.Key, setting.Name));
            var newFilePath = GetFilePath(directory, name);
            // stream.Name keeps the path the stream was opened with, so after the move it no
            // longer names an existing file, and the token's Dispose finds nothing there to clean
            // up.
            File.Move(fullName, newFilePath);
        }


        /// <summary>
        /// Checks only that some token for the key is registered, not that it is this token.
        /// </summary>
        protected override void AssertLockHeld<T>(ISettingLockToken<T> lockToken)
        {
            if(lockToken == null)
            {
                throw new ArgumentNullException("lockToken");
            }

            lock(_locks)
            {
                if(!_locks.ContainsKey(lockToken.Key))
                {
                    throw new SettingLockNotHeldException(lockToken.Key);
                }
            }
        }

        protected override ISetting<T> UpdateSetting<T>(ISetting<T> setting)
        {
            if(setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            lock(_locks)
            {
                //must have a lock token already if calling lock
                var lockToken = _locks[setting.Key];

                //force the setting to have correct permissions rather than store with custom ones
                AssertCorrectPermissions(setting.SecurityInformation);

                base.UpdateSetting(setting);
                RenameFileToIncludeName(lockToken.Stream, setting);
            }

            // The returned value comes from GetSetting(setting.Key) after lock(_locks) is
            // released, not from the argument.
            return GetSetting(setting.Key);
        }

        protected override void DeleteSettingInternal<T>(ISetting<T> setting)
        {
            if(setting == null)
            {
                throw new ArgumentNullException("setting");
            }
            // GetFilePath resolves the current named file for the key, or the bare 'id.ext' path
            // when there is none. File.Delete does not throw for a file that does not exist.
            var filePath = GetFilePath(setting.Key);
            File.Delete(filePath);
        }

        /// <summary>
        /// Creates the category folder on demand, so lookups and listings never fail for lack of
        /// it, and returns its full path.
        /// </summary>
        private static string CreateDirectory(string rootDirectory, string category)
        {
            var path = Path.Combine(rootDirectory, category);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return Path.GetFullPath(path);
        }

        private string GetFilePath<T>(ISettingKey<T> key)
        {
            var directory = CreateDirectory(_rootPath, key.Category.Id);
            // The pattern 'id__*' matches named files for this key but not the unnamed 'id.ext'
            // file from GetLock, so the fallback below builds that path directly. '45__*' also
            // does not match '450__...'.
            var searchPattern = string.Format(CultureInfo.InvariantCulture, "{0}{1}*", key.Id, FileNameSeparator);
            var files = Directory.GetFiles(directory, searchPattern);
            // When one key has several files, the first in sorted order is used, the same choice
            // GetSettingKeysForCategory makes.
            if(files.Length > 1)
            {
                var firstFile = files.OrderBy(f => f).First();
                GLog.Warning(string.Format(CultureInfo.InvariantCulture, "Duplicate setting file found for key '{0}'. '{1}' will be used", key, firstFile));
                return firstFile;
            }
            if(files.Length == 1)
            {
                return files.First();
            }
            // With no named file the path is the bare id, e.g. key 45 gives '45.grs' in the
            // category folder.
            return GetFilePath(directory, key.Id);
        }

        public string GetFilePath(string directory, string name)
        {
            directory = Path.GetFullPath(directory);
            var fileName = name.ToValidFileName(string.Empty);
            // Empty separator and name slots leave 'name.ext'.
            var filePath = String.Format(CultureInfo.InvariantCulture, FileNameFormat, name, string.Empty, string.Empty, _fileExtension);
            var result = Path.Combine(directory, filePath);
            if(result.Length <= MaxPathLength)
            {
                return result;
            }
            // The sanitised name is cut by the overflow: a 270-character path drops 15 characters
            // from the name. If the directory leaves no room, the name shrinks to nothing, and a
            // path still over the limit throws PathTooLongException.
            var diff = result.Length - MaxPathLength;
            var nameLength = Math.Max(0, fileName.Length - diff);
            fileName = fileName.Substring(0, nameLength);
            filePath = String.Format(CultureInfo.InvariantCulture, FileNameFormat, fileName, string.Empty, string.Empty, _fileExtension);
            result = Path.Combine(directory, filePath);
            if(result.Length > MaxPathLength)
            {
                throw new PathTooLongException(string.Format(CultureInfo.InvariantCulture, "Path is too long ({0} characters): {1}", result.Length, result));
            }
            return result;
        }

        /// <summary>
        /// Lock handle returned by GetLock. It owns the write stream, exposes it to the store
        /// through IFileSettingLockToken, and runs the store's release callback on Dispose.
        /// </summary>
        private class FileSettingLockToken<T> : ISettingLockToken<T>, IFileSettingLockToken
        {
            private readonly Action _dispose;
            private FileStream _stream;

            public FileSettingLockToken(ISettingKey<T> key, FileStream stream, SettingLockInfo settingLockInfo, bool fileWasCreatedByLock, Action dispose)
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                if (stream == null)
                {
                    throw new ArgumentNullException("stream");
                }
                if (settingLockInfo == null)
                {
                    throw new ArgumentNullException("settingLockInfo");
                }
                if (dispose == null)
                {
                    throw new ArgumentNullException("dispose");
                }

                _dispose = dispose;
                Key = key;
                _stream = stream;
                SettingLockInfo = settingLockInfo;
                FileWasCreatedByLock = fileWasCreatedByLock;
            }

            public void Dispose()
            {
                // Interlocked.Exchange lets only the first Dispose close the stream, and Stream
                // returns null after that. The release callback still runs on every call.
                var stream = Interlocked.Exchange(ref _stream, null);
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    //if the lock file is empty then cleanup 
                    try
                    {
                        var name = stream.Name;
                        if (File.Exists(name) && new FileInfo(name).Length == 0)
                        {
                            File.Delete(name);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged rather than rethrown, so the release callback below
                        // still runs.
                        GLog.Error(ex, "Failed to delete empty setting file");
                    }
                }
                _dispose();
            }

            public FileStream Stream
            {
                get { return _stream; }
            }

            public ISettingKey<T> Key { get; private set; }
            public SettingLockInfo SettingLockInfo { get; private set; }
            public bool FileWasCreatedByLock { get; set; }
        }

        /// <summary>
        /// Non-generic view of the token, so _locks can hold tokens of any T while the store
        /// reaches the stream and the new-file flag.
        /// </summary>
        private interface IFileSettingLockToken
        {
            FileStream Stream { get; }
            bool FileWasCreatedByLock { get; set; }
        }
    }
}
