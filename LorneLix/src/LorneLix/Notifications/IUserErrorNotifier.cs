using System;
using LorneLix.Notifications;

namespace lornelix.Notifications
{
    /// <summary>
    /// Interface used by the UserErrorQueue to determine what to queue.
    /// </summary>
    [Obsolete(@"Please use INotificationSink instead - see IUserErrorNotifier.cs file for description of this decision")]
    public interface IUserErrorNotifier
    {
        /// <summary>
        /// An observable object containing the notifications that are currently being raised.
        /// </summary>
        IObservable<ErrorNotification> Errors { get; }
    }
}
