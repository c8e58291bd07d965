/*
 * Contract for processing one local file, cancellable through the token, with events for start,
 * completion and error.
 */
using System;
using System.Threading;

namespace lornelix.UpdateEngine.DataService;

public interface IProcessor
{
    void ProcessFile(string fileFullPath, CancellationToken cancelProcessingToken);

    event EventHandler<ProcessEventArgs> ProcessStarted;
    event EventHandler<ProcessEventArgs> ProcessComplete;
    event EventHandler<ProcessErrorEventArgs> ProcessError;
}
