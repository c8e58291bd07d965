/*
 * A sink reporting an exception with its sender to the user, plus an obsolete observable of
 * errors.
 */
using System;

namespace LorneLix.Notifications
{
    public interface INotificationSink
    {
        void NotifyUser(object sender, Exception exception);
    }

    [Obsolete("Please use INotificationSink instead - see IUserErrorNotifier.cs file for description of this decision")]
    public interface IUserErrorNotifier
    {
        IObservable<ErrorNotification> Errors { get; }
    }
}
