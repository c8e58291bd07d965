/*
 * Provides two ways to block until a task finishes. WaitWhileDispatching runs a nested WPF
 * dispatcher loop, so the calling thread keeps processing dispatcher messages while it waits.
 * WaitIgnoringOperationCanceledExceptions waits normally but swallows cancellation exceptions.
 */
#region Usings

using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Threading;

#endregion

namespace LorneLix.Extensions
{
    public static class TaskExtensions
    {
        #region Methods

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public static void WaitWhileDispatching(this Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            var frame = new DispatcherFrame();
            // The continuation sets Continue to false, which makes PushFrame return.
            // ExecuteSynchronously runs the continuation on the thread that completes the task.
            task.ContinueWith(
                _ => frame.Continue = false,
                TaskContinuationOptions.ExecuteSynchronously);
            Dispatcher.PushFrame(frame);
        }

        public static void WaitIgnoringOperationCanceledExceptions(this Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                // Handle rethrows a new AggregateException holding any inner exception that is not
                // an OperationCanceledException. If every inner exception was a cancellation, the
                // method returns normally.
                ex.Handle(e => e is OperationCanceledException);
            }
        }

        #endregion
    }
}
