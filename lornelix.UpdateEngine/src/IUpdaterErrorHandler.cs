/*
 * Describes a named, disposable component that takes on an updater's errors and exposes a WinForms
 * control.
 */
using System;

namespace lornelix.UpdateEngine
{
    public interface IUpdaterErrorHandler : IDisposable
    {
        string Name { get; }

        void HandleErrorsFrom(IUpdater updater);

        System.Windows.Forms.UserControl Interface { get; }
    }
}
