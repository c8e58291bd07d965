/*
 * Stores items of type T in one directory, one XML file each, named by the item's Id followed by a
 * file-safe form of its Name, and written with NetDataContractSerializer. Save and Delete first
 * pass through VerifyOrCreateWarehouseDirectory and then a private internal method, and they raise
 * the Saved or Deleted event only when that method returns true. Save tries to remove every file
 * whose name starts with the Id before it writes the new one, so a renamed item does not leave its
 * old file behind. LoadAll and LoadById find files and hand each to TryLoad, which reads through a
 * binder that limits the types it may build and moves any file that fails into a subdirectory. The
 * default item given to the constructor is merged into LoadAll results by Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LorneLix.Comparers;
using LorneLix.Data.Specifications;
using lornelix.Diagnostics;
using LorneLix.Extensions;
using LorneLix.Extensions.IO;

namespace LorneLix.Data.Warehouse
{
    /// <summary>
    /// Every use of this class produces a compiler warning that points callers to
    /// DataContractWarehouse.
    /// </summary>
    [Obsolete("Please use the DataContractWarehouse instead")]
    public class Warehouse<T> : IWarehouse<T> where T : class, IWarehouseable
    {
        /// <summary>
        /// Subdirectory created next to a failed file; LoadAll searches only the top directory, so
        /// files moved here are not read again.
        /// </summary>
        protected static readonly string FailedFilesSubdirectory = "FailedToLoad";

        /// <summary>
        /// Goes between the Id and the name part, giving names of the form
        /// "&lt;Id&gt;__&lt;Name&gt;.xml".
        /// </summary>
        private static readonly string FILENAME_SEPARATOR = "__";

        /// <summary>
        /// A fixed-size array of zero or one item; LoadAll can return this same instance, so
        /// calling Add on the returned collection throws NotSupportedException.
        /// </summary>
        private readonly IList<T> DefaultItems;

        public Warehouse(string warehousePath, T defaultItem = null)
        {
            // Kept as given, so a relative path resolves against the current directory each time
            // it is used; VerifyOrCreateWarehouseDirectory turns it into a full path.
            WarehousePath = warehousePath;
            if (defaultItem.IsNull())
            {
                DefaultItems = new T[] { };
            }
            else
            {
                DefaultItems = new[] { defaultItem };
            }

            // Try/catch/rethrow here to be able to log the error with the appropriate Warehouse name.
            try
            {
                // Instead of wrapping all of the filesystem actions in a check that the directory exists, let's make sure it exists up front.
                if (!Directory.Exists(WarehousePath))
                {
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(WarehousePath);
                }
            }
            catch (Exception ex)
            {
                GLog.Error(ex,
                            "[{0}] occurred while attempting to verify and create the root directory at [{1}] for a [{2}] Warehouse.",
                            ex.GetType().Name,
                            WarehousePath,
                            typeof(T).GetFriendlyName());
                // Rethrowing leaves the caller without a warehouse instance, so no other member
                // ever runs against a directory that could not be created.
                throw;
            }
        }

        public string WarehousePath { get; private set; }

        public static string DefaultWarehouseDirectoryName
        {
            get { return "Warehouse"; }
        }

        /// <summary>
        /// Checks the directory again on every operation because it may be removed after
        /// construction; on failure it returns false with an empty path, and every caller stops
        /// there without touching the filesystem.
        /// </summary>
        protected bool VerifyOrCreateWarehouseDirectory(out string returnedDirectoryPath)
        {
            string warehouseDirectory = WarehousePath;
            try
            {
                if (!Directory.Exists(warehouseDirectory))
                {
                    Directory.CreateDirectory(warehouseDirectory);
                }
            }
            catch (Exception ex)
            {
                GLog.Error(ex,
                            "[{0}] occurred while attempting to verify (existence of/create if necessary) directory [{1}].",
                            ex.GetType().Name,
                            warehouseDirectory);

                returnedDirectoryPath = string.Empty;
                return false;
            }
            // The absolute path is what the file searches and writes use, so log messages show
            // full paths.
            returnedDirectoryPath = Path.GetFullPath(warehouseDirectory);
            return true;
        }

        /// <summary>
        /// Uses copy-then-delete rather than a move, so the file is removed only after a copy
        /// exists.
        /// </summary>
        protected static void MoveFailedFile(string filePath)
        {
            // For example, "Warehouse/a.xml" goes to "Warehouse/FailedToLoad/a.xml".
            string failedFilesDirectoryPath = Path.Combine(Path.GetDirectoryName(filePath), FailedFilesSubdirectory);
            try
            {
                if (!Directory.Exists(failedFilesDirectoryPath))
                {
                    Directory.CreateDirectory(failedFilesDirectoryPath);
                }
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                                "[{0}] occurred while attempting to verify existence of/create directory for backing up failed file. Directory was [{1}]. Failed file cannot be moved.",
                                ex.GetType().Name,
                                failedFilesDirectoryPath);
                return;
            }

            string failedFilePath = Path.Combine(failedFilesDirectoryPath, Path.GetFileName(filePath));
            try
            {
                // Copy without overwrite throws if a file of that name already sits in the
                // subdirectory; the original then stays in place and is read again by the next
                // LoadAll.
                File.Copy(filePath, failedFilePath);
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                                "[{0}] occurred while attempting to copy item that failed to load from [{1}] to [{2}]. Did not remove failed file.",
                                ex.GetType().Name,
                                filePath,
                                failedFilePath);
                return;
            }

            try
            {
                // Reached only after a successful copy; if this delete fails, both files remain.
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                                "[{0}] occurred while attempting to delete item that failed to load from [{1}].",
                                ex.GetType().Name,
                                filePath);
                // No need to return, the method exits after this.
            }
        }

        /// <summary>
        /// Overrides must still start the name with the Id, because LoadById and DeleteItemInternal
        /// find files only by the "&lt;Id&gt;*" prefix.
        /// </summary>
        protected virtual string GetFileNameFromItem(T item)
        {
            string safeName = item.Name.ToValidFileName(string.Empty);

            string fileName = string.Format(CultureInfo.InvariantCulture,
                "{0}{1}{2}.xml",
                item.Id,
                FILENAME_SEPARATOR,
                safeName);

            string filePath = Path.Combine(WarehousePath, fileName);
            filePath = Path.GetFullPath(filePath);
            // The limit is checked against the full path, but only the name part is shortened. For
            // example, a 270-character path gives overage 15, and the name loses its last 15
            // characters. Math.Max stops at an empty name, and the Id, separator and extension are
            // left unchanged.
            if (filePath.Length > 255)
            {
                // Need to trim.
                int overage = filePath.Length - 255;
                safeName = safeName.Substring(0, Math.Max(0, safeName.Length - overage));
                fileName = string.Format(CultureInfo.InvariantCulture,
                    "{0}{1}{2}.xml",
                    item.Id,
                    FILENAME_SEPARATOR,
                    safeName);
            }

            // Returns the bare file name; callers combine it with the directory.
            return fileName;
        }


        /// <summary>
        /// Returns true even when some files failed to load; those files are skipped and moved by
        /// TryLoad. Returns false only when the directory cannot be verified or listed, and then
        /// gives the defaults.
        /// </summary>
        public bool LoadAll(out ICollection<T> allItems)
        {
            var loadedItems = new List<T>();
            string directory = string.Empty;
            if (!VerifyOrCreateWarehouseDirectory(out directory))
            {
                allItems = DefaultItems;
                return false;
            }

            string[] filePaths;
            try
            {
                // Only ".xml" files at the top level are read, so files in FailedToLoad are
                // ignored.
                filePaths = Directory.GetFiles(directory, "*.xml", SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                    "[{0}] occurred while attempting to get list of items from [{1}]. Returning no items.",
                    ex.GetType().Name,
                    directory);
                allItems = DefaultItems;
                return false;
            }

            foreach (string filePath in filePaths)
            {
                T loaded;
                loaded = default(T);
                if (TryLoad(filePath, out loaded))
                {
                    loadedItems.Add(loaded);
                }
            }

            if (loadedItems.Any())
            {
                var comparer = new DelegatedEqualityComparer<T, Guid>(t => t.Id);
                // Union keeps loaded items first and drops any later item whose Id is already
                // present. For example, loaded Ids {A, B} with default Id A give {loaded A, B};
                // two files sharing an Id collapse to the first one read.
                allItems = loadedItems.Union(DefaultItems, comparer).ToList();
            }
            else
            {
                // When nothing loaded, including an empty directory, the result is just the
                // default item or an empty array.
                allItems = DefaultItems;
            }

            return true;
        }

        public bool LoadById(Guid id, out T item)
        {
            string warehouseDirectory = string.Empty;
            if (!VerifyOrCreateWarehouseDirectory(out warehouseDirectory))
            {
                item = default(T);
                return false;
            }

            try
            {
                // The Guid's default text form is the prefix; any file type matches, not only
                // ".xml", and only the top level is searched.
                string[] matchingFiles = Directory.GetFiles(warehouseDirectory, id + "*");
                // With more than one match, neither file is loaded, and no file is moved.
                if (matchingFiles.Length > 1)
                {
                    GLog.Warning("Could not load [{0}] using Id [{1}] because multiple files exist with that ID.",
                                typeof(T).GetFriendlyName(),
                                id);
                    item = default(T);
                    return false;
                }
                if (matchingFiles.Length == 0)
                {
                    GLog.Warning("Could not load [{0}] using Id [{1}] because no matching files were found.",
                                typeof(T).GetFriendlyName(),
                                id);
                    item = default(T);
                    return false;
                }

                // A file that fails here is moved aside by TryLoad, just as during LoadAll.
                return TryLoad(matchingFiles[0], out item);
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                            "[{0}] occurred while attempting to find matching file to load from in [{1}].",
                            ex.GetType().Name,
                            warehouseDirectory);
                item = default(T);
                return false;
            }
        }

        /// <summary>
        /// Turns any exception from TryLoadItemInternal into a false result, so a single bad file
        /// never stops LoadAll; the failed file is moved before returning.
        /// </summary>
        protected virtual bool TryLoad(string filePath, out T loaded)
        {
            loaded = default(T);
            try
            {
                loaded = TryLoadItemInternal(filePath);
                return true;
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                            "[{0}] occurred while deserializing [{1}] item from [{2}].",
                            ex.GetType().Name,
                            typeof(T).GetFriendlyName(),
                            filePath);
                MoveFailedFile(filePath);
                return false;
            }
        }

        protected virtual T TryLoadItemInternal(string filePath)
        {
            try
            {
                object loadedObject = null;
                using (var fileStream = File.OpenRead(filePath))
                {
                    // Deserialize with most specific assembly
                    var deserializer = new AssemblyLocatorNetContractDeserializer(typeof(IDecimalComparisonOperator).Assembly);
                    Stream fixedStream = deserializer.FixStream(fileStream);
                    // Setting Binder routes every type name in the stream through
                    // ItemBinder.BindToType, so disallowed types fail before any object of them is
                    // built.
                    loadedObject = new NetDataContractSerializer { Binder = new ItemBinder() }.Deserialize(fixedStream);
                }

                // A readable file that holds some other type yields null here and becomes a
                // FormatException.
                var loaded = loadedObject as T;
                if (loaded != null)
                    return loaded;


                throw new FormatException(string.Format(CultureInfo.InvariantCulture,
                                                        "A [{0}] item could not be loaded from the file [{1}].",
                                                        typeof(T).GetFriendlyName(),
                                                        filePath));
            }
            catch (SerializationException)
            {
                // This will capture SerializationExceptions that were encountered when attempting to deserialize the type
                // It will then rethrow in order to capture the original exception type and move the file to the error directory.
                throw;
            }
            catch (FormatException ex)
            {
                // FormatException and the general exceptions are logged here and again by TryLoad;
                // SerializationException is logged only once, by TryLoad.
                GLog.Warning(ex, "[{0}] occurred while attempting to load item from [{1}].", ex.GetType().Name, filePath);
                throw;
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                            "[{0}] occurred while attempting to open [{1}] before deserialization.",
                            ex.GetType().Name,
                            filePath);
                throw;
            }
        }

        /// <summary>
        /// Returns false without raising Saved if the directory check or the internal save fails.
        /// </summary>
        public bool Save(T toSave)
        {
            string warehouseDirectory = string.Empty;
            if (!VerifyOrCreateWarehouseDirectory(out warehouseDirectory))
            {
                return false;
            }

            var returnCode =  SaveItemInternal(toSave, warehouseDirectory);
            if (returnCode)
                RaiseSaved(toSave);

            return returnCode;
        }

        /// <summary>
        /// Serializes into memory first, so a serialization failure returns before any existing
        /// file is deleted.
        /// </summary>
        private bool SaveItemInternal(T toSave, string directory)
        {
            if (toSave == null)
            {
                GLog.Warning("A NULL item cannot be saved.");
                return false;
            }

            string filePath = Path.Combine(directory, GetFileNameFromItem(toSave));

            byte[] serialized;
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    // Saving uses no binder; the type limits apply only when reading.
                    new NetDataContractSerializer().Serialize(memoryStream, toSave);
                    serialized = memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                                "[{0}] occurred while saving [{1}] item [{2}] to [{3}].",
                                ex.GetType().Name,
                                typeof(T).GetFriendlyName(),
                                GetIdentifierForItem(toSave),
                                filePath);
                return false;
            }

            // Removes every file starting with the Id, including one under the item's old Name;
            // its result is ignored, and a file with the same new name is truncated by
            // FileMode.Create anyway.
            DeleteItemInternal(toSave, directory);
            try
            {
                // Create makes a new file or truncates an existing one. If opening or writing
                // fails after the deletion above, no file remains for the item.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    try
                    {
                        fileStream.Write(serialized, 0, serialized.Length);
                        GLog.Info("Saved [{0}] item [{1}] to [{2}].",
                                        typeof(T).GetFriendlyName(),
                                        GetIdentifierForItem(toSave),
                                        filePath);
                        // Returning inside the using block still disposes the stream, which
                        // flushes the bytes to disk.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        GLog.Warning(ex,
                                        "[{0}] occurred while saving [{1}] item [{2}] to [{3}].",
                                        ex.GetType().Name,
                                        typeof(T).GetFriendlyName(),
                                        GetIdentifierForItem(toSave),
                                        filePath);

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                GLog.Warning(ex,
                                "[{0}] occurred while opening file writer for file [{1}].",
                                ex.GetType().Name,
                                filePath);
                return false;
            }
        }

        /// <summary>
        /// Deleted is raised whenever DeleteItemInternal returns true, including when no file
        /// existed.
        /// </summary>
        public bool Delete(T toDelete)
        {
            string directory = string.Empty;
            if (!VerifyOrCreateWarehouseDirectory(out directory))
            {
                return false;
            }

            var returnCode = DeleteItemInternal(toDelete, directory);
            if (returnCode)
                RaiseDeleted(toDelete);

            return returnCode;
        }

        /// <summary>
        /// Static so SaveItemInternal can call it without raising the Deleted event.
        /// </summary>
        private static bool DeleteItemInternal(T toDelete, string directory)
        {
            if (toDelete == null)
            {
                GLog.Warning("A NULL item cannot be deleted.");
                return false;
            }

            try
            {
                string[] files = Directory.GetFiles(directory, toDelete.Id + "*");
                if (files.Length == 0)
                {
                    GLog.Verbose("The [{0}] item [{1}] could not be deleted because no matching files existed.",
                        typeof(T).GetFriendlyName(),
                        GetIdentifierForItem(toDelete));
                    // Deleting an item with no file counts as success.
                    return true;
                }

                int filesDeleted = 0;
                foreach (string file in files)
                {
                    try
                    {
                        // Skips a file that disappeared between GetFiles and this delete without
                        // counting it.
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                            filesDeleted++;
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be deleted is only logged at verbose level; the
                        // method still returns true, and filesDeleted leaves that file out.
                        GLog.Verbose("Could not delete file for [{0}] item [{1}] at path [{2}].",
                            typeof(T).GetFriendlyName(),
                            GetIdentifierForItem(toDelete),
                            file);
                    }
                }

                GLog.Info("Deleted [{0}] files matching [{1}] item [{2}] from [{3}].",
                    filesDeleted,
                    typeof(T).GetFriendlyName(),
                    GetIdentifierForItem(toDelete),
                    directory);

                // The message is logged only when two or more files matched the same Id prefix and
                // were removed.
                GLog.WarningIf(filesDeleted > 1,
                                "Multiple files matching [{0}] item [{1}] were deleted. There should only ever be one file matching an item.",
                                typeof(T).GetFriendlyName(),
                                GetIdentifierForItem(toDelete));
                return true;
            }
            catch (Exception ex)
            {
                GLog.Error(ex,
                            "[{0}] occurred while attempting to delete [{1}] item [{2}].",
                            ex.GetType().Name,
                            typeof(T).GetFriendlyName(),
                            GetIdentifierForItem(toDelete));

                return false;
            }
        }

        private static string GetIdentifierForItem(T item)
        {
            // Gives the text used in log messages; a null Name formats as empty.
            return string.Format(CultureInfo.InvariantCulture, "ID: [{0}], Name: [{1}]", item.Id, item.Name);
        }

        /// <summary>
        /// The lock on this object covers Add and Remove; Raise in RaiseSaved runs without taking
        /// it.
        /// </summary>
        private readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>> _saved = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>>();

        /// <summary>
        ///  Occurs when an item is saved to the warehouse.
        /// </summary>
        public event EventHandler<WarehouseNotificationEventArgs<T>> Saved
        {
            add
            {
                lock (_saved)
                {
                    _saved.Add(value);
                }
            }

            remove
            {
                lock (_saved)
                {
                    _saved.Remove(value);
                }
            }

        }

        /// <summary>
        /// Called only after the file has been written, with the same instance that was saved.
        /// </summary>
        private void RaiseSaved(T saved)
        {
            var args = new WarehouseNotificationEventArgs<T>(saved);
            _saved.Raise(this, args);
        }


        /// <summary>
        /// Guarded and raised the same way as _saved.
        /// </summary>
        private readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>> _deleted = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>>();

        /// <summary>
        ///  Occurs when an item is deleted from the warehouse.
        /// </summary>
        public event EventHandler<WarehouseNotificationEventArgs<T>> Deleted
        {
            add
            {
                lock (_deleted)
                {
                    _deleted.Add(value);
                }
            }

            remove
            {
                lock (_deleted)
                {
                    _deleted.Remove(value);
                }
            }

        }

        /// <summary>
        /// Called only when DeleteItemInternal reported success.
        /// </summary>
        private void RaiseDeleted(T deleted)
        {
            var args = new WarehouseNotificationEventArgs<T>(deleted);
            _deleted.Raise(this, args);
        }

        // limits the types that may be built when reading stored items
        private sealed class ItemBinder : SerializationBinder
        {
            /// <summary>
            /// Framework types beyond primitives, enums and System.Collections.Generic that stored
            /// items may contain.
            /// </summary>
            private static readonly Type[] allowedTypes = { typeof(string), typeof(decimal), typeof(Guid), typeof(DateTime),
                typeof(DateTimeOffset), typeof(TimeSpan) };
            // mscorlib, System and System.Core, the framework assemblies that hold System.Collections.Generic.
            private static readonly Assembly[] frameworkAssemblies = { typeof(object).Assembly, typeof(Uri).Assembly, typeof(HashSet<>).Assembly };

            /// <summary>
            /// A null result becomes a SerializationException, which TryLoadItemInternal rethrows
            /// and TryLoad answers by moving the file.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The serializer writes mscorlib as "0". Each generic definition, generic argument and
                // array element type of the name goes through FindAssembly and FindType.
                string qualifiedName = typeName + ", " + (assemblyName == "0" ? typeof(object).Assembly.FullName : assemblyName);
                // With throwOnError false, a type refused by FindAssembly or FindType makes
                // GetType return null instead of throwing.
                Type bound = Type.GetType(qualifiedName, FindAssembly, FindType, false);
                if (bound != null)
                    return bound;
                throw new SerializationException("Type not permitted in a stored item: " + typeName);
            }

            /// <summary>
            /// Allows the three framework assemblies and T's own assembly by simple name, and loads
            /// any other assembly whose name starts with "LorneLix", ignoring case. Any other
            /// assembly gives null, so its types cannot be bound.
            /// </summary>
            private static Assembly FindAssembly(AssemblyName name)
            {
                Assembly framework = frameworkAssemblies.FirstOrDefault(a => a.GetName().Name == name.Name);
                if (framework != null)
                    return framework;
                if (name.Name == typeof(T).Assembly.GetName().Name)
                    return typeof(T).Assembly;
                if (name.Name.StartsWith("LorneLix", StringComparison.OrdinalIgnoreCase))
                    return Assembly.Load(name);
                return null;
            }

            /// <summary>
            /// Types from non-framework assemblies are returned as found. Framework types pass only
            /// if they are primitive, an enum, listed in allowedTypes, or in
            /// System.Collections.Generic. For example, Int32 and List`1 pass, while
            /// System.IO.FileInfo is refused.
            /// </summary>
            private static Type FindType(Assembly assembly, string typeName, bool ignoreCase)
            {
                // A null assembly means FindAssembly refused it, so no type is returned.
                Type found = assembly == null ? null : assembly.GetType(typeName, false, ignoreCase);
                if (found == null || !frameworkAssemblies.Contains(assembly))
                    return found;
                if (found.IsPrimitive || found.IsEnum || allowedTypes.Contains(found) || found.Namespace == "System.Collections.Generic")
                    return found;
                return null;
            }
        }
    }

    public class WarehouseNotificationEventArgs<T> : EventArgs where T : class, IWarehouseable
    {
        /// <summary>
        /// Item is set only here and cannot be changed afterwards.
        /// </summary>
        public WarehouseNotificationEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
