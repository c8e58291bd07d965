using System;

namespace lornelix.Notifications
{
    /// <summary>
    /// <para>A notification sink is a simple interface that a notifying subsystem can use to notify its client that an exception has been detected. The notifying subsystem will call the object that implements this interface (the notification sink) to notify that an exception has been detected.</para>
    /// <para>One should be aware that this is the contract between the subsystem and its client. Nothing is said about the consequences of the exception in terms of the execution of the system - either process halt or kill are possible and that is a separate concern to the notification.</para>
    /// </summary>
    public interface INotificationSink
    {
        /// <summary>
        /// Called by the notifying subsystem when it detects an exception. The sink only reports
        /// the exception; whether execution continues after that is a separate concern.
        /// </summary>
        void NotifyUser(object sender, Exception exception);
    }
}
