/*
 * Attaches a continuation that runs only when the task faults and reads its Exception, which marks
 * the fault as observed. The original task is returned, not the continuation.
 */
using System;
using System.Threading.Tasks;

namespace LorneLix.Data.Extensions
{
  public static class Tasks
  {
    public static Task IgnoreExceptions(this Task task)
    {
      if (task == null)
      {
        throw new ArgumentNullException("task");
      }

      task.ContinueWith(
        c =>
        {
          AggregateException exception = c.Exception;
        },
        TaskContinuationOptions.NotOnRanToCompletion |
        TaskContinuationOptions.NotOnCanceled |
        TaskContinuationOptions.ExecuteSynchronously);

      return task;
    }
  }
}
