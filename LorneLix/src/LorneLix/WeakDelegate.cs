using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace LorneLix
{
    /// <summary>
    /// Event handlers that do not keep their target alive, so subscribing to a longer-lived
    /// object's event does not hold the subscriber.
    /// </summary>
    public static class WeakDelegate
    {
        /// <summary>
        /// Returns a handler that calls the given one while its target lives and does nothing after
        /// it is collected. Keep the returned handler to unsubscribe it later.
        /// </summary>
        public static EventHandler<TEventArgs> MakeWeak<TEventArgs>(EventHandler<TEventArgs> handler)
            where TEventArgs : EventArgs
        {
            if (handler.Target == null)
            {
                return handler;
            }

            var target = new WeakReference(handler.Target);
            var method = handler.Method;
            return (sender, e) =>
            {
                var liveTarget = target.Target;
                if (liveTarget == null)
                {
                    return;
                }

                try
                {
                    method.Invoke(liveTarget, new[] { sender, e });
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            };
        }
    }
}
