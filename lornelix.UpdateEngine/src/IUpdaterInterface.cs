/*
 * Declares a disposable component that can be subscribed to updaters.
 */
using System;

namespace lornelix.UpdateEngine
{
    public interface IUpdaterInterface : IDisposable
    {
        void AddSubscribtion(IUpdater iUpdater);
    }
}
