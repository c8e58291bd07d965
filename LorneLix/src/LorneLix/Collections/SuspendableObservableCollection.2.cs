namespace lornelix.Collections
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
#if !WP8
#endif

    /// <summary>
    /// An extentions of <see cref="ObservableCollection{T}"/> that can stop performing collection notifications for collection changes
    /// it can also combine multiple collection changed arguments together
    /// </summary>
    public class SuspendableObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        readonly object _suspenderLock = new object();
        CollectionChangedSuspender _CollectionChangedSuspender;
        bool disposed;
        /// <summary>
        /// Returns a lock object (as well as suspending collection changed notifications).  
        /// When the lock object is disposed it will resume the collection changed notifications
        /// </summary>
        public IDisposable SuspendCollectionChangedNotifications()
        {
            lock (_suspenderLock)
            {
                var previous = _CollectionChangedSuspender;
                _CollectionChangedSuspender = new CollectionChangedSuspender(this);
                if (previous != null && previous.Args != null)
                {
                    _CollectionChangedSuspender.OnCollectionChanged(previous.Args);
                }

                return _CollectionChangedSuspender;
            }

        }

        /// <summary>
        /// Overrides the Collection changed event and suspends triggering the event
        /// When suspended it will track collection changed events and combine them
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (_suspenderLock)
            {
                if (_CollectionChangedSuspender == null)
                {
                    base.OnCollectionChanged(e);
                }
                else
                {
                    _CollectionChangedSuspender.OnCollectionChanged(e);
                }
            }

        }

        void Resume(CollectionChangedSuspender suspender)
        {
            lock (_suspenderLock)
            {
                if (!ReferenceEquals(_CollectionChangedSuspender, suspender))
                {
                    return;
                }

                this._CollectionChangedSuspender = null;
                if (suspender.Args != null)
                {
                    base.OnCollectionChanged(suspender.Args);
                }
            }
        }

        void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.DisposeManagedResources();
            }

            this.DisposeUnmanagedResources();
            this.disposed = true;
        }

        protected virtual void DisposeManagedResources()
        {
            var managedResources = this._CollectionChangedSuspender;
            if (managedResources != null)
            {
                managedResources.Dispose();
            }
        }

        protected virtual void DisposeUnmanagedResources()
        {
            // No unmanaged resources in this class but method 
            // is included for inheritted classes
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region CollectionChangedSuspender
        class CollectionChangedSuspender : IDisposable
        {
            readonly SuspendableObservableCollection<T> _ParentCollection;
            bool disposed;

            public CollectionChangedSuspender(SuspendableObservableCollection<T> parent)
            {
                this._ParentCollection = parent;
            }

            public void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
            {
                if (this.Args == null)
                {
                    this.Args = e;
                }
                // We already got a reset, not much point taking the collection changes now
                else if (this.Args.Action == NotifyCollectionChangedAction.Reset)
                {
                    return;
                }
                else
                {
                    //// We already got a change, return a reset and we can regenerate the actions when we restart collection change
                    this.Args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                }
            }

            public NotifyCollectionChangedEventArgs Args { get; private set; }

            void Dispose(bool disposing)
            {
                if (this.disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.DisposeManagedResources();
                }

                this.DisposeUnmanagedResources();
                this.disposed = true;
            }

            protected virtual void DisposeManagedResources()
            {
                this._ParentCollection.Resume(this);
            }

            protected virtual void DisposeUnmanagedResources()
            {
                // No unmanaged resources in this class but method 
                // is included for inheritted classes
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion

    }
}
