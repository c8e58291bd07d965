/*
 * Keeps the download state for one file type and persists it to an XML state file. DownloaderState
 * holds the files waiting to be downloaded, the files waiting to be verified, and one
 * DataServiceState per data service holding the last good order identifier there. When the
 * configured service list changes, UpdateDataServiceUrls realigns that list, merges rows whose
 * URLs are equivalent under UriEqualityComparer, and moves every pending download into the
 * verification set. SaveState writes through a temp file and swaps it in, and LoadState returns
 * null instead of throwing. LastGoodIdentifier and its keyed collection are marked obsolete and
 * are not used by DownloaderState.
 */
using lornelix.UpdateEngine.DataService.DataServiceReference;
using Serilog;
using SerilogTimings.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading;
using System.Xml.Serialization;
using LorneLix;

// ReSharper disable ArgumentsStyleOther

namespace lornelix.UpdateEngine.DataService.Processes.Downloaders;

[Serializable]
public class DownloaderState
{
    /// <summary>
    /// Resolved on each access, so every call builds a logger carrying this type as its context.
    /// </summary>
    private static ILogger Logger
        => Log.ForContext<DownloaderState>();

    /// <summary>
    /// Leaves FileType and all collections null; only the public constructor creates the empty
    /// collections.
    /// </summary>
    private DownloaderState() {}

    /// <summary>
    /// downloaderId is stored as FileType, which is also the only value Equals and GetHashCode look
    /// at.
    /// </summary>
    public DownloaderState(string downloaderId)
    {
        FileType = downloaderId;
        LastGoodIdentifiers = [];
        PendingDownloadFileCollection = new DataFileSet();
        PendingVerificationFileCollection = new DataFileSet();
    }

    public string FileType { get; set; }

    /// <summary>
    /// Two states with the same FileType count as equal even when their pending files differ;
    /// FileType must be non-null before hashing, or this throws.
    /// </summary>
    public override int GetHashCode()
        => FileType.GetHashCode();

    public override bool Equals(object obj)
    {
        if (obj is not DownloaderState that)
        {
            return false;
        }

        if (FileType != that.FileType)
        {
            return false;
        }

        return true;
    }
    
    public DataFileSet PendingDownloadFileCollection { get; set; }
    
    public DataFileSet PendingVerificationFileCollection { get; set; }
    public List<DataServiceState> LastGoodIdentifiers { get; set; }

    /// <summary>
    /// Index i of LastGoodIdentifiers follows index i of dataServiceUrls: existing entries only get
    /// their DataServiceUri reassigned, missing ones are appended and surplus ones cut off.
    /// Example: three saved entries and two URLs leave two entries, the first two old ones under
    /// the new URIs.
    /// </summary>
    public void UpdateDataServiceUrls(IList<(string Uri, HashSet<string> AltUrls)> dataServiceUrls)
    {
        for (var i = 0; i < dataServiceUrls.Count; i++)
        {
            if (LastGoodIdentifiers.Count > i)
            {
                LastGoodIdentifiers[i].DataServiceUri = dataServiceUrls[i].Uri;
            }
            else
            {
                LastGoodIdentifiers.Add(new DataServiceState(dataServiceUrls[i].Uri));
            }
        }

        if (LastGoodIdentifiers.Count > dataServiceUrls.Count)
        {
            LastGoodIdentifiers.RemoveRange(dataServiceUrls.Count, LastGoodIdentifiers.Count - dataServiceUrls.Count);
        }

        // Both sets are cleaned first so that a download row finds its verification counterpart
        // under the same configured URL.
        PendingVerificationFileCollection = CleanFileCollection(PendingVerificationFileCollection, dataServiceUrls);
        PendingDownloadFileCollection = CleanFileCollection(PendingDownloadFileCollection, dataServiceUrls);

        // Each pending download is merged into the verification set under a web service row with
        // the same Url, created when absent; together with the Clear below, nothing stays pending
        // download and every known file awaits verification.
        foreach (var downloadWebServiceRow in PendingDownloadFileCollection.WebService.Rows.Cast<DataFileSet.WebServiceRow>())
        {
            var verificationWebServiceRow = PendingVerificationFileCollection.WebService.Rows
                .Cast<DataFileSet.WebServiceRow>().Where(d => d.Url == downloadWebServiceRow.Url).FirstOrDefault();

            if (verificationWebServiceRow == null)
            {
                verificationWebServiceRow = PendingVerificationFileCollection.WebService.NewWebServiceRow();
                verificationWebServiceRow.Url = downloadWebServiceRow.Url;
                PendingVerificationFileCollection.WebService.AddWebServiceRow(verificationWebServiceRow);
            }

            CopyWebServiceData(downloadWebServiceRow, verificationWebServiceRow);
        }

        // Clear removes every row from every table, and AcceptChanges commits that so the emptied
        // set carries no pending row changes.
        PendingDownloadFileCollection.Clear();
        PendingDownloadFileCollection.AcceptChanges();

        // Each files row in the verification set goes through an edit cycle with no field changed.
        foreach (var files in PendingVerificationFileCollection.Files.Rows.Cast<DataFileSet.FilesRow>())
        {
            files.BeginEdit();
            files.EndEdit();
        }
    }
    
    /// <summary>
    /// Rebuilds only when some stored web service row has a URL that differs as text from every
    /// configured URL yet is equivalent under UriEqualityComparer to a configured URL or one of its
    /// alternatives; otherwise the same instance comes back unchanged.
    /// </summary>
    private DataFileSet CleanFileCollection(DataFileSet dirty, IList<(string Url, HashSet<string> AltUrls)> urls)
    {
        var uriComparer = new UriEqualityComparer();

        if (dirty.WebService.Rows.Cast<DataFileSet.WebServiceRow>().Any(oldWebServiceRow => !urls.Any(s => s.Url == oldWebServiceRow.Url) && urls.Any(s => uriComparer.Equals(s.Url, oldWebServiceRow.Url) || s.AltUrls.Any(x => uriComparer.Equals(x, oldWebServiceRow.Url)))))
        {
            // The configured URL and each of its alternatives map to the same new row, so old rows
            // under any of those spellings merge into it; Add throws if two keys are equal under
            // the comparer, such as an alternative equal to another configured URL.
            var uriWebServices = new Dictionary<string, DataFileSet.WebServiceRow>(uriComparer);
            var clean = new DataFileSet();

            foreach (var (url, altUrls) in urls)
            {
                var webServiceRow = clean.WebService.NewWebServiceRow();
                webServiceRow.Url = url;
                clean.WebService.AddWebServiceRow(webServiceRow);

                uriWebServices.Add(url, webServiceRow);

                foreach (var altUrl in altUrls)
                {
                    uriWebServices.Add(altUrl, webServiceRow);
                }
            }

            // An old row with no equivalent configured URL keeps its own Url in a row of its own,
            // so its files are carried over rather than dropped.
            foreach (var oldWebServiceRow in dirty.WebService.Rows.Cast<DataFileSet.WebServiceRow>())
            {
                if (uriWebServices.TryGetValue(oldWebServiceRow.Url, out var newWebServiceRow))
                {
                    CopyWebServiceData(oldWebServiceRow, newWebServiceRow);
                }
                else
                {
                    newWebServiceRow = clean.WebService.NewWebServiceRow();
                    newWebServiceRow.Url = oldWebServiceRow.Url;
                    clean.WebService.AddWebServiceRow(newWebServiceRow);
                    CopyWebServiceData(oldWebServiceRow, newWebServiceRow);
                }
            }

            // Marks every copied row unchanged, so the rebuilt set holds no pending additions.
            clean.AcceptChanges();

            return clean;
        }

        return dirty;
    }

    
    /// <summary>
    /// Merges the DataFileType, Host and Files rows under oldWebServiceRow into newWebServiceRow,
    /// which may belong to another DataFileSet. Rows already present win and are not overwritten: a
    /// file type matches by FileType, a host by address, a file by Name.
    /// </summary>
    private static void CopyWebServiceData(DataFileSet.WebServiceRow oldWebServiceRow, DataFileSet.WebServiceRow newWebServiceRow)
    {
        var newDataSet = (DataFileSet) newWebServiceRow.Table.DataSet;

        // Throws UriFormatException when the new row's Url is not an absolute URI.
        var webServiceUri = new Uri(newWebServiceRow.Url);

        foreach (var oldDataFileTypeRow in oldWebServiceRow.GetDataFileTypeRows())
        {
            var newDataFileTypeRow = newWebServiceRow.GetDataFileTypeRows()
                .Where(d => d.FileType == oldDataFileTypeRow.FileType).FirstOrDefault();

            if (newDataFileTypeRow == null)
            {
                newDataFileTypeRow = newDataSet.DataFileType.NewDataFileTypeRow();
                newDataFileTypeRow.WebServiceRow = newWebServiceRow;
                newDataFileTypeRow.FileType = oldDataFileTypeRow.FileType;
                newDataFileTypeRow.Url = newWebServiceRow.Url;
                newDataSet.DataFileType.AddDataFileTypeRow(newDataFileTypeRow);
            }

            foreach (var oldHostRow in oldDataFileTypeRow.GetHostRows())
            {
                // The host is looked up by the new URL's host, not the old row's address, so all
                // old hosts under one file type collapse into a single host row for the new
                // service.
                var hostRow = newDataFileTypeRow.GetHostRows()
                    .Where(d => d.Address == webServiceUri.Host).FirstOrDefault();

                if (hostRow == null)
                {
                    hostRow = newDataSet.Host.NewHostRow();
                    hostRow.DataFileTypeRow = newDataFileTypeRow;
                    hostRow.Scheme = webServiceUri.Scheme;
                    hostRow.Address = webServiceUri.Host;
                    // Port follows the scheme alone: https gives 443 and any other scheme 80, even
                    // when the URL names another port.
                    hostRow.Port = string.Equals(webServiceUri.Scheme, "https", StringComparison.OrdinalIgnoreCase)
                        ? 443
                        : 80;
                    // Path and the optional credentials come from whichever old host first creates
                    // this row; later old hosts only add their files.
                    hostRow.Path = oldHostRow.Path;
                    if (!oldHostRow.IsDomainNull()) hostRow.Domain = oldHostRow.Domain;
                    if (!oldHostRow.IsUsernameNull()) hostRow.Username = oldHostRow.Username;
                    if (!oldHostRow.IsPasswordNull()) hostRow.Password = oldHostRow.Password;
                    newDataSet.Host.AddHostRow(hostRow);
                }

                foreach (var oldFilesRow in oldHostRow.GetFilesRows())
                {
                    var filesRow = hostRow.GetFilesRows()
                        .Where(d => d.Name == oldFilesRow.Name).FirstOrDefault();

                    // A file whose Name already exists under the host keeps its existing size and
                    // identifiers.
                    if (filesRow == null)
                    {
                        filesRow = newDataSet.Files.NewFilesRow();
                        filesRow.HostRow = hostRow;
                        filesRow.Name = oldFilesRow.Name;
                        filesRow.Size = oldFilesRow.Size;
                        filesRow.ContentIdentifier = oldFilesRow.ContentIdentifier;
                        filesRow.OrderIdentifier = oldFilesRow.OrderIdentifier;
                        filesRow.TicksOffsetFromUtc = oldFilesRow.TicksOffsetFromUtc;
                        if (!oldFilesRow.IsLocalFileNameNull()) filesRow.LocalFileName = oldFilesRow.LocalFileName;

                        newDataSet.Files.AddFilesRow(filesRow);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Finds the entry through MatchesUri, appending a new one at the end when none matches, and
    /// raises its Value to orderIdentifier only when the stored value is empty or sorts lower.
    /// </summary>
    public void SetDataserviceState(string dataServiceUrl, string orderIdentifier)
    {
        // Find by value
        var dataServiceState = LastGoodIdentifiers.FirstOrDefault(ds => ds.MatchesUri(dataServiceUrl));

        // Not found by value - create a new one
        if (dataServiceState == null)
        {
            dataServiceState = new DataServiceState(dataServiceUrl);
            LastGoodIdentifiers.Add(dataServiceState);
        }

        // Update value
        if (string.IsNullOrEmpty(dataServiceState.Value) ||
            string.CompareOrdinal(dataServiceState.Value, orderIdentifier) < 0)
        {
            dataServiceState.Value = orderIdentifier;

            // As that source must have everything previous if at this delta
            var startIndex = LastGoodIdentifiers.IndexOf(dataServiceState);

            // Every entry after the updated one receives the same identifier, whatever it held
            // before. Example: with entries A, B, C, raising B to "0005" sets C to "0005" too and
            // leaves A untouched.
            for (var i = startIndex + 1; i < LastGoodIdentifiers.Count; i++)
            {
                LastGoodIdentifiers[i].Value = orderIdentifier;
            }
        }
    }

    /// <summary>
    /// Returns true on success and false on any exception, which is logged as a warning; no
    /// exception reaches the caller.
    /// </summary>
    public static bool SaveState(string stateFile, DownloaderState state)
    {
        using (Logger.TimeOperation("{FileType}: Saving state", state.FileType))
        {
            // GetTempFileName creates an empty file in the user's temp folder, so OpenWrite writes
            // into that file from its start.
            var tempFile = Path.GetTempFileName();

            try
            {
                Stream stream = null;

                // use temp file to avoid problem out A/V tools like to lock files while they scan for viruses.
                using (stream = File.OpenWrite(tempFile))
                {
                    var xs = new XmlSerializer(typeof(DownloaderState));
                    xs.Serialize(stream, state);
                }

                // Serialization has finished before the old state file is deleted, so a serializer
                // failure leaves the existing state file untouched.
                WaitForFile(tempFile, TimeSpan.FromMilliseconds(500));

                // delete the original only as no error was thrown
                DeleteFile(stateFile, TimeSpan.FromMilliseconds(500));
                // Move fails when stateFile still exists, which is why DeleteFile must succeed
                // first.
                File.Move(tempFile, stateFile);

                // A moved file can carry the permissions it got in the temp folder; clearing
                // access rule protection lets the rules inherited from the state file's folder
                // apply to it.
                var fs = File.GetAccessControl(stateFile);
                fs.SetAccessRuleProtection(false, false);
                File.SetAccessControl(stateFile, fs);

                return true;
            }
            catch (Exception e)
            {
                Logger.Warning(e, "[{0}]. [{1}] occurred while saving state.", state.FileType, e.GetType().Name);
                return false; /* Do nothing if we can't save the state */
            }
        }
    }

    /// <summary>
    /// Polls every 10 ms until the file exists or wait has elapsed, then throws if it still does
    /// not exist.
    /// </summary>
    private static void WaitForFile(string fileName, TimeSpan wait)
    {
        // chill for a couple of ms to ensure it was written
        var stop = DateTime.Now.Add(wait);

        while (!File.Exists(fileName) && DateTime.Now < stop)
        {
            Thread.Sleep(10);
        }

        if (!File.Exists(fileName))
        {
            // issue with the file system the following operations will fail.
            throw new Exception("File '" + fileName + "' does not exist.");
        }
    }

    /// <summary>
    /// Does nothing when the file is absent; otherwise deletes it and polls every 10 ms for up to
    /// wait. Any failure, the timeout included, is rethrown wrapped with the file name, so
    /// SaveState's catch treats it like any other error.
    /// </summary>
    private static void DeleteFile(string fileName, TimeSpan wait)
    {
        try
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);

                // chill for a couple of ms to ensure it was removed
                var stop = DateTime.Now.Add(wait);

                while (File.Exists(fileName) && DateTime.Now < stop)
                {
                    Thread.Sleep(10);
                }

                // if it's still there throw an error
                if (File.Exists(fileName))
                {
                    // issue with the file system the following operations will fail.
                    throw new Exception("File '" + fileName + "' still exists after delete.");
                }
            }
        }
        catch (Exception e)
        {
            throw new Exception("Unable to delete file '" + fileName + "'", e);
        }
    }

    /// <summary>
    /// Returns null both when the file does not exist and when reading or deserializing fails, so
    /// callers must handle null and can tell the cases apart only from the log.
    /// </summary>
    public static DownloaderState LoadState(string stateFile)
    {
        var log = Logger;

        try
        {
            if (File.Exists(stateFile))
            {
                using (Stream stream = File.Open(stateFile, FileMode.Open))
                {
                    var xs = new XmlSerializer(typeof(DownloaderState));
                    var state = (DownloaderState) xs.Deserialize(stream);
                    log.Information("State loaded successfully from {File}", stateFile);
                    return state;
                }
            }

            log.Information("State file {File} was not found", stateFile);
            return null;
        }
        catch (Exception e)
        {
            log.Warning(e, "Error occurred while loading state.");
            return null;
        }
    }
}

/// <summary>
/// Holds a string value together with the UTC time it last changed.
/// </summary>
[Serializable]
[Obsolete(
    "Exist for backward compatability only - do not use outside of SOAP deserialiser")]
public class LastGoodIdentifier
{
    #region Constructors

    public LastGoodIdentifier()
    {
        _Value = string.Empty;
    }

    #endregion

    #region Properties

    private string _Value;

    /// <summary>
    /// Stays at default(DateTime) until Value first changes, so CalculateAge on an untouched
    /// instance measures the span since DateTime.MinValue.
    /// </summary>
    private DateTime valueLastChangedDate;

    public string Value
    {
        get => _Value;
        set
        {
            // Assigning an equal value, including string.Empty right after construction, leaves
            // the timestamp as it was.
            if (value != _Value)
            {
                _Value = value;
                valueLastChangedDate = DateTime.UtcNow;
            }
        }
    }

    /// <summary>
    /// Measured against UTC now, matching the UtcNow stored by the setter.
    /// </summary>
    public TimeSpan CalculateAge()
        => DateTime.UtcNow.Subtract(valueLastChangedDate);

    #endregion
}

/// <summary>
/// Keyed by data service URL on top of NameObjectCollectionBase; the indexers, Get, Set, Add and
/// Remove go through the base lookups, while GetIndex and Contains scan with exact string equality.
/// </summary>
[Serializable]
[Obsolete(
    "Exists only for backward compatability to load the deprecated SOAP serialised state files.")]
public class LastGoodIdentifierCollection : NameObjectCollectionBase,
    System.Collections.Generic.IEnumerable<KeyValuePair<string, LastGoodIdentifier>>
{
    #region Constructors

    internal LastGoodIdentifierCollection() {}

    internal LastGoodIdentifierCollection(int capacity)
        : base(capacity) {}

    internal LastGoodIdentifierCollection(IHashCodeProvider hashProvider, IComparer comparer)
        : base(hashProvider, comparer) {}

    /// <summary>
    /// Used when the collection is restored through SerializationInfo-based deserialization.
    /// </summary>
    internal LastGoodIdentifierCollection(SerializationInfo info, StreamingContext context)
        : base(info, context) {}

    internal LastGoodIdentifierCollection(int capacity, IHashCodeProvider hashProvider, IComparer comparer)
        : base(
            capacity, hashProvider, comparer) {}

    #endregion

    public LastGoodIdentifier this[string dataServiceUrl]
    {
        get => Get(dataServiceUrl);
        set => Set(dataServiceUrl, value);
    }

    /// <summary>
    /// Read-only by position; writing needs a key.
    /// </summary>
    public LastGoodIdentifier this[int index] => Get(index);

    public LastGoodIdentifier Get(string dataServiceUrl)
        => (LastGoodIdentifier) BaseGet(dataServiceUrl);

    public LastGoodIdentifier Get(int index)
        => (LastGoodIdentifier) BaseGet(index);

    public void Set(string dataServiceUrl, LastGoodIdentifier lastGoodIdentifier)
        => BaseSet(dataServiceUrl, lastGoodIdentifier);

    public void Clear()
        => BaseClear();

    public void Add(string dataServiceUrl, LastGoodIdentifier lastGoodIdentifier)
        => BaseAdd(dataServiceUrl, lastGoodIdentifier);

    public void Remove(string dataServiceUrl)
        => BaseRemove(dataServiceUrl);

    public void RemoveAt(int index)
        => BaseRemoveAt(index);

    /// <summary>
    /// Copies only the values, not the keys, into dest starting at index.
    /// </summary>
    public void CopyTo(Array dest, int index)
        => BaseGetAllValues().CopyTo(dest, index);

    public bool HasKeys()
        => BaseHasKeys();

    public string GetKey(int index)
        => BaseGetKey(index);

    /// <summary>
    /// Linear scan comparing each key with ==, which is ordinal and case-sensitive; returns -1 when
    /// no key matches.
    /// </summary>
    public int GetIndex(string dataServiceUrl)
    {
        for (var i = 0; i < Count; i++)
        {
            if (Keys[i] == dataServiceUrl) return i;
        }

        return -1;
    }

    public bool Contains(string dataServiceUrl)
    {
        var keys = BaseGetAllKeys();

        foreach (var key in keys)
        {
            if (key == dataServiceUrl) return true;
        }

        return false;
    }

    public bool Contains(LastGoodIdentifier lastGoodIdentifier)
    {
        var values = (LastGoodIdentifier[]) BaseGetAllValues(typeof(LastGoodIdentifier));

        foreach (var value in values)
        {
            // == is reference equality here, so an equal-valued but distinct instance is not
            // found.
            if (value == lastGoodIdentifier) return true;
        }

        return false;
    }

    /// <summary>
    /// Hides the base enumerator, which yields only keys, and yields key-value pairs instead; for a
    /// repeated key Get(key) returns the first entry's value, so each pair with that key carries
    /// that same value.
    /// </summary>
    public new IEnumerator<KeyValuePair<string, LastGoodIdentifier>> GetEnumerator()
    {
        foreach (string key in Keys)
        {
            yield return new KeyValuePair<string, LastGoodIdentifier>(key, Get(key));
        }
    }
}

/// <summary>
/// Treats two URL strings as equal when their host, path and query match ignoring case, regardless
/// of scheme, port or user info; CleanFileCollection uses it as its dictionary key comparer.
/// </summary>
public class UriEqualityComparer : IEqualityComparer<string>
{
    public bool Equals(string x, string y)
    {
        // Two nulls or two matching relative strings return here; any other null or relative input
        // throws in new Uri.
        if (string.Equals(x, y, StringComparison.OrdinalIgnoreCase)) return true;

        var uriX = new Uri(x);
        var uriY = new Uri(y);
        var componentsToCompare = UriComponents.Host | UriComponents.Path | UriComponents.Query;

        // Example: two URLs with the same host and path that differ only in scheme and port
        // compare as 0 here and count as equal.
        var compareResult = Uri.Compare(uriX, uriY, componentsToCompare, UriFormat.SafeUnescaped,
            StringComparison.OrdinalIgnoreCase);

        return compareResult == 0;
    }

    /// <summary>
    /// Hashes only the upper-cased host and path-with-query, leaving out scheme and port just as
    /// Equals does, so equal URLs share a bucket; null or relative input throws.
    /// </summary>
    public int GetHashCode(string obj)
    {
        var uri = new Uri(obj);

        return HashCodeHelper.ComputeHashCode(
            uri.GetComponents(UriComponents.Host, UriFormat.Unescaped).ToUpperInvariant(),
            uri.GetComponents(UriComponents.PathAndQuery, UriFormat.Unescaped).ToUpperInvariant());
    }
}
