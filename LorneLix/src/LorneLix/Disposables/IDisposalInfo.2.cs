using System;

namespace lornelix.Disposables
{
    /// <summary>
    /// An object that supports IDisposable and is able to state whether it has been disposed or not.
    /// </summary>
    public interface IDisposalInfo : IDisposable
    {
        /// <summary>
        /// Gets whether the object has been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
