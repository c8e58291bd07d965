/*
 * Disposable process exposing its file type and id, started and stopped.
 */
using System;

namespace lornelix.UpdateEngine.DataService;

public interface IDataServiceUpdaterProcess : IDisposable
{
    string FileType { get; }
    string ProcessId { get; set; }

    void Start();
    void Stop();
    void RequestStop();
}
