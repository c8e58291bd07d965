/*
 * Dispose order options, and a disposable exposing whether it was disposed.
 */
using System;

namespace LorneLix.Disposables
{
    public enum DisposeOrder
    {
        InOrder,
        Reverse
    }

    public interface IDisposalInfo : IDisposable
    {
        bool IsDisposed { get; }
    }
}
