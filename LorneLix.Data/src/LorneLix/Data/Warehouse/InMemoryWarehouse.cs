/*
 * Keeps items for the life of the object in a dictionary keyed by their Id, behind the same load,
 * save and delete calls and Saved and Deleted events as the persistent warehouses. The stored
 * values are the references passed to Save, so changing a saved object changes what later loads
 * return. Events are raised only when the dictionary call reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lornelix.Diagnostics;
using LorneLix.Extensions;

namespace LorneLix.Data.Warehouse
{
    /// <summary>
    /// This warehouse stores items in memory and does not persist between sessions.
    /// </summary>
    public class InMemoryWarehouse<TItem> : IWarehouse<TItem>
        where TItem : class, IWarehouseable
    {
        readonly Dictionary<Guid, TItem> _store = new Dictionary<Guid, TItem>();
        public bool LoadAll(out System.Collections.Generic.ICollection<TItem> allItems)
        {
            // ToList copies the values, so adding to or removing from the returned collection
            // leaves the store untouched.
            allItems = _store.Values.ToList();
            return true;
        }

        public bool LoadById(Guid id, out TItem item)
        {
            // A missing id leaves item null and returns false.
            if (_store.TryGetValue(id, out item))
            {
                return true;
            }
            return false;
        }

        public bool Save(TItem toSave)
        {
            if (toSave.IsNull())
            {
                return false;
            }

            // Whether an existing entry is replaced, and what is returned, depend on the TryAdd
            // extension called with true as its third argument; Saved fires only on a true result.
            var result = _store.TryAdd(toSave.Id, toSave, true);

            if (result)
            {
                RaiseSaved(toSave);
            }

            return result;
        }

        public bool Delete(TItem toDelete)
        {
            if (toDelete.IsNull())
            {
                return false;
            }

            // Remove returns false for an Id not in the store, so deleting an unknown item raises
            // no event.
            var result = _store.Remove(toDelete.Id);

            if (result)
            {
                RaiseDeleted(toDelete);
            }
            
            return result;
        }

        readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<TItem>>> _saved = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<TItem>>>();
        public event EventHandler<WarehouseNotificationEventArgs<TItem>> Saved
        {
            add
            {
                // The lock serializes subscription changes only; RaiseSaved and RaiseDeleted raise
                // without it.
                lock (_saved)
                {
                    _saved.Add(value);
                }
            }
            remove
            {
                lock (_saved)
                {
                    _saved.Remove(value);
                }
            }
        }

        private void RaiseSaved(TItem saved)
        {
                var args = new WarehouseNotificationEventArgs<TItem>(saved);
                _saved.Raise(this, args);
        }

        readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<TItem>>> _deleted = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<TItem>>>();
        public event EventHandler<WarehouseNotificationEventArgs<TItem>> Deleted
        {
            add
            {
                lock (_deleted)
                {
                    _deleted.Add(value);
                }
            }
            remove
            {
                lock (_deleted)
                {
                    _deleted.Remove(value);
                }
            }
        }

        private void RaiseDeleted(TItem deleted)
        {
            var args = new WarehouseNotificationEventArgs<TItem>(deleted);
            _deleted.Raise(this, args);
        }
    }
}
