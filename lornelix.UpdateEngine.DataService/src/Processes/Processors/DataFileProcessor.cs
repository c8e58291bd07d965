using LorneLix.Data.DatabaseAccess;
using SerilogTimings.Extensions;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Threading;

namespace lornelix.UpdateEngine.DataService.Processes.Processors;

/// <summary>
/// Loads a downloaded data file into the database. A file lies in the folder named after its file
/// type, and is read as a DataSet with that type's schema (an XSD, asked for through XmlSchemaUnknown
/// the first time and kept). Each table of the DataSet is written through the data adapter of the
/// same name (DataAccessManager.PrepareUpdate / UpdateData, one transaction per table); rows already
/// stored under their key are updated. A loaded file is deleted; a file that fails is moved to the
/// failed-file folder.
/// </summary>
public class DataFileProcessor : IProcessor
{
    private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<DataFileProcessor>();
    private readonly ConcurrentDictionary<string, string> _schemas = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly string _failedFolder;

    public DataFileProcessor(string failedFolder)
    {
        _failedFolder = failedFolder;
        Directory.CreateDirectory(_failedFolder);
    }

    public event EventHandler<ProcessEventArgs> ProcessStarted;
    public event EventHandler<ProcessEventArgs> ProcessComplete;
    public event EventHandler<ProcessErrorEventArgs> ProcessError;

    /// <summary>
    /// Raised when a file's type has no schema yet; a handler gives it with AddSchema.
    /// </summary>
    public event EventHandler<XmlSchemaUnknownEventArgs> XmlSchemaUnknown;

    /// <summary>
    /// The rows written by the last file that loaded.
    /// </summary>
    public int RowsWritten { get; private set; }

    public static string FileTypeOf(string fileFullPath) => Path.GetFileName(Path.GetDirectoryName(fileFullPath));

    public void AddSchema(string fileType, string schema) => _schemas[fileType] = schema;

    public void ProcessFile(string fileFullPath, CancellationToken cancelProcessingToken)
    {
        var fileType = FileTypeOf(fileFullPath);
        if (!_schemas.ContainsKey(fileType))
        {
            XmlSchemaUnknown?.Invoke(this, new XmlSchemaUnknownEventArgs(fileType));
        }
        if (!_schemas.TryGetValue(fileType, out var schema))
        {
            // Without its schema the file cannot be judged: it stays where it is for the next start.
            ProcessError?.Invoke(this, new ProcessErrorEventArgs(fileFullPath, new InvalidOperationException($"The schema of file type {fileType} is not available.")));
            return;
        }

        ProcessStarted?.Invoke(this, new ProcessEventArgs(fileFullPath));
        try
        {
            using (_logger.TimeOperation("{FileType}: loading {File}", fileType, fileFullPath))
            {
                var data = new DataSet();
                data.ReadXmlSchema(new StringReader(schema));
                data.ReadXml(fileFullPath, XmlReadMode.IgnoreSchema);

                var rows = 0;
                foreach (DataTable table in data.Tables)
                {
                    cancelProcessingToken.ThrowIfCancellationRequested();
                    if (table.Rows.Count == 0)
                    {
                        continue;
                    }
                    // PrepareUpdate holds the adapter and UpdateData then takes TheBigLock, while a read
                    // takes TheBigLock and then the adapter: taking TheBigLock first keeps that order.
                    lock (DataAccessManager.TheBigLock)
                    using (var operation = DataAccessManager.PrepareUpdate(table.TableName, cancelProcessingToken))
                    {
                        var (inserted, updated, _) = DataAccessManager.UpdateData(table, operation);
                        operation.Complete();
                        rows += inserted + updated;
                    }
                }
                RowsWritten = rows;
            }
            File.Delete(fileFullPath);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.Warning(ex, "{FileType}: {File} could not be loaded; moving it to {Folder}", fileType, fileFullPath, _failedFolder);
            var failed = new DataServiceFile(fileFullPath);
            failed.Move(_failedFolder);
            ProcessError?.Invoke(this, new ProcessErrorEventArgs(failed.FilePath, ex));
            return;
        }
        ProcessComplete?.Invoke(this, new ProcessEventArgs(fileFullPath));
    }
}
