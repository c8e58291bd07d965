/*
 * Sets out the contract for an updater. It covers a name and sort key, getting configuration under
 * a parent window, loading settings, and starting and stopping. It also gives a UI object and its
 * type, plus error and message events with arrays of past entries.
 */
using System;
using System.Windows.Forms;

namespace lornelix.UpdateEngine
{
    public interface IUpdater : IDisposable, IComparable
    {
        string Name { get; }

        string SortKey { get; }

        /// <summary>
        /// The parent window lets any configuration UI be shown over the caller's form.
        /// </summary>
        void AcquireConfiguration(IWin32Window parent);

        void LoadSettings();

        void Start();

        void Stop();

        UpdaterInterface Interface
        {
            get;
        }

        Type InterfaceType
        {
            get;
        }

        event UpdaterErrorEventHandler UpdaterError;

        event UpdaterMessageEventHandler UpdaterMessage;

        UpdaterErrorEventArgs[] Errors
        {
            get;
        }

        UpdaterMessageEventArgs[] Messages
        {
            get;
        }
    }
}
