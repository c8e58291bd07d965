/*
 * Holds back change notices from an observable collection while a suspender object is alive, then
 * raises them as one notice. Asking for a suspender makes it current; while one is current,
 * OnCollectionChanged hands each notice to it instead of raising it. The suspender keeps the first
 * notice and turns any further ones into a single Reset. Disposing the current suspender calls
 * Resume, which clears it and raises the held notice, if there is one, and disposing the
 * collection does the same for a suspender still current. Every read or write of the current
 * suspender happens under one lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using LorneLix.Annotations.CodeQuality;

namespace LorneLix.Collections
{
    /// <summary>
    /// Provides an observable collection with the ability to suspend change notifications.
    /// *** DOES NOT DERIVE FROM DISPOSEABLE BASE CLASS
    /// </summary>
    [PublicAPI]
    public class SuspendableObservableCollection<T>
        : ObservableCollection<T>, IDisposable
    {
        public SuspendableObservableCollection()
        {
        }

        /// <summary>
        /// A call while a suspender is current returns one that is not current. Disposing it resumes
        /// nothing, because Resume ignores suspenders that are not current, and the current one keeps
        /// holding notices until it is disposed.
        /// </summary>
        public IDisposable SuspendCollectionChangedNotifications()
        {
            lock (_suspenderLock)
            {
                if (_CollectionChangedSuspender != null)
                    return new CollectionChangedSuspender(this);
                _CollectionChangedSuspender = new CollectionChangedSuspender(this);
                return _CollectionChangedSuspender;
            }
        }

        /// <summary>
        /// Holding the lock orders this check against suspender creation and Resume; event handlers
        /// run while the lock is held.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (_suspenderLock)
            {
                if (_CollectionChangedSuspender != null)
                {
                    _CollectionChangedSuspender.OnCollectionChanged(e);
                }
                else
                {
                    base.OnCollectionChanged(e);
                }
            }
        }
        private void Resume(
            CollectionChangedSuspender suspender)
        {
            lock (_suspenderLock)
            {
                // A stale suspender, one never made current or already resumed, does nothing, so
                // double disposal cannot raise a notice twice.
                if (ReferenceEquals(_CollectionChangedSuspender, suspender))
                {
                    _CollectionChangedSuspender = null;
                    var args = suspender.Args;
                    if (args != null)
                    {
                        // The field is cleared before this call, and the base method is called
                        // directly, so the held notice reaches handlers instead of being held
                        // again.
                        base.OnCollectionChanged(args);
                    }
                }
            }
        }

        private class CollectionChangedSuspender
            : IDisposable
        {
            private readonly SuspendableObservableCollection<T> _ParentCollection;
            public CollectionChangedSuspender(SuspendableObservableCollection<T> parent)
            {
                _ParentCollection = parent;
            }

            /// <summary>
            /// Example: a single Add while suspended is raised unchanged on resume; an Add followed
            /// by a Remove becomes one Reset, and any later notices leave that Reset in place.
            /// </summary>
            public void OnCollectionChanged(
                NotifyCollectionChangedEventArgs e)
            {
                if (Args == null)
                {
                    Args = e;
                } else if (Args.Action == NotifyCollectionChangedAction.Reset)
                {
                    return;
                }
                else
                {
                    Args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                }
            }

            public NotifyCollectionChangedEventArgs Args { get; private set; }

            private void Dispose(bool disposing)
            {
                // A second Dispose returns here, so each suspender calls Resume at most once.
                if (disposed)
                    return;

                if (disposing)
                {
                    DisposeManagedResources();
                }

                DisposeUnmanagedResources();

                disposed = true;
            }

            protected virtual void DisposeManagedResources()
            {
                _ParentCollection.Resume(this);
            }
            protected virtual void DisposeUnmanagedResources()
            {
            }

            private bool disposed;

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Guards _CollectionChangedSuspender across suspend, notify and resume.
        /// </summary>
        private readonly object _suspenderLock = new object();
        /// <summary>
        /// The suspender whose notices are being held, or null when notices are raised straight
        /// away.
        /// </summary>
        private CollectionChangedSuspender _CollectionChangedSuspender;
        private bool disposed;

        #region IDisposeable
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                DisposeManagedResources();
            }

            DisposeUnmanagedResources();

            disposed = true;
        }

        protected virtual void DisposeManagedResources()
        {
            // Goes through the suspender's own Dispose, so subscribers still receive the held
            // notice.
            _CollectionChangedSuspender?.Dispose();
        }
        protected virtual void DisposeUnmanagedResources()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposeable
    }
}
