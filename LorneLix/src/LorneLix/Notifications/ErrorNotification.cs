/*
 * Wraps an exception in a notification object that exposes it only through a read-only property.
 */
using System;

namespace LorneLix.Notifications
{
    public class ErrorNotification
    {
        private readonly Exception _exception;

        public ErrorNotification(Exception exception)
        {
            _exception = exception;
        }

        public Exception Exception => _exception;
    }
}
