/*
 * Stores items of one type as XML written by a DataContractSerializer, leaving where the text
 * lives to an ICrudStrategy that hands out readers and writers by Guid. Loading walks the
 * strategy's ids and deserializes each one, reports failed entries back to the strategy and falls
 * back to an optional default item whose Id matches. Saving and deleting go through the strategy
 * and then raise Saved or Deleted. The known types and the optional DataContractResolver given to
 * the constructor are used by every serializer it builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using lornelix.Diagnostics;

namespace LorneLix.Data.Warehouse
{
    public class DataContractWarehouse<T> : IWarehouse<T>
        where T : class, IWarehouseable
    {
        private ICrudStrategy _crudStrategy;
        private T _defaultItem;
        private DataContractResolver _dataContractResolver;
        private IEnumerable<Type> _knownTypes;

        public DataContractWarehouse(ICrudStrategy crudFactory, T defaultItem = null, IEnumerable<Type> knownTypes = null, DataContractResolver dataContractResolver = null)
        {
            _crudStrategy = crudFactory;
            _defaultItem = defaultItem;
            _dataContractResolver = dataContractResolver;
            _knownTypes = knownTypes;
        }

        /// <summary>
        /// Ids that fail to load are skipped, so the result can hold fewer items than GetAll
        /// returned; the method itself always reports true.
        /// </summary>
        public bool LoadAll(out ICollection<T> allItems)
        {
            var list = new List<T>();

            var ids = _crudStrategy.GetAll();

            foreach (var id in ids)
            {
                T item;
                if (LoadById(id, out item))
                {
                    list.Add(item);
                }
            }

            allItems = list;

            // The default item is appended only when no loaded item shares its Id, so a stored
            // copy takes its place. E.g. stored ids A and B with a default of Id C give three
            // items; with a default of Id A, two.
            if (_defaultItem.IsNotNull() && !allItems.Any(i => i.Id == _defaultItem.Id))
            {
                allItems.Add(_defaultItem);
            }

            return true;
        }

        private DataContractSerializer CreateSerailizer()
        {
            // The arguments set no limit on items in the object graph, keep extension data, do not
            // preserve object references, use no surrogate and pass the constructor's resolver. A
            // new serializer is built on each call.
            var serializer = new DataContractSerializer(typeof(T), _knownTypes, int.MaxValue, false, false, null, this._dataContractResolver);
            return serializer;
        }

        public bool LoadById(Guid id, out T item)
        {
            try
            {
                using (var reader = _crudStrategy.Read(id))
                using (XmlReader xmlReader = System.Xml.XmlReader.Create(reader))
                {
                    var serializer = CreateSerailizer();
                    // The as-cast yields null when the XML holds another type, which then falls
                    // back to the default lookup.
                    item = serializer.ReadObject(xmlReader) as T;

                    if (item.IsNull())
                    {
                        item = GetDefaultItemOrNull(id);
                    }

                    return item.IsNotNull();
                }
            }
            catch (Exception x)
            {
                GLog.Error(x, "[{0}] occurred while deserializing item with id [{1}]", x.GetType().Name, id);
                // The strategy is told of the failure before the default is chosen, so a bad entry
                // can be set aside while the default is still returned for its id.
                _crudStrategy.FailedToLoad(id);
                item = GetDefaultItemOrNull(id);
                return item.IsNotNull();
            }
        }

        private T GetDefaultItemOrNull(Guid id)
        {
            if (_defaultItem.IsNotNull() && _defaultItem.Id == id)
            {
                return _defaultItem;
            }
            return null;
        }

        public bool Save(T item)
        {
            if (item.IsNull())
            {
                GLog.Warning("A NULL item cannot be saved.");
                return false;
            }

            try
            {
                var settings = new XmlWriterSettings();
                settings.Indent = true;

                // Both writers are disposed before Saved is raised, so listeners run only after
                // the XML has been fully written and closed.
                using (var writer = _crudStrategy.Create(item.Id, item.Name))
                using (XmlWriter xmlWriter = System.Xml.XmlWriter.Create(writer, settings))
                {
                    var serializer = CreateSerailizer();
                    serializer.WriteObject(xmlWriter, item);
                }

                // A throw during writing skips this, so Saved is raised only for writes that
                // completed.
                RaiseEvent(_saved, item);
                return true;
            }
            catch (Exception x)
            {
                GLog.Error(x, "[{0}] occurred while serializing item with id [{1}] named [{2}]", x.GetType().Name, item.Id, item.Name);
                return false;
            }
        }

        public bool Delete(T item)
        {
            try
            {
                if (item.IsNull())
                {
                    GLog.Warning("A NULL item cannot be deleted.");
                    return false;
                }

                // Exceptions from the strategy are logged and turned into false, and Deleted is
                // then not raised.
                _crudStrategy.Delete(item.Id);

                RaiseEvent(_deleted, item);

                return true;
            }
            catch (Exception x)
            {
                GLog.Error(x, "[{0}] occurred while deleting item with id [{1}] named [{2}]", x.GetType().Name, item.Id, item.Name);

                return false;
            }
        }

        private void RaiseEvent(FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>> weakEventHandler, T item)
        {
            if (weakEventHandler.IsNotNull())
            {
                var args = new WarehouseNotificationEventArgs<T>(item);
                weakEventHandler.Raise(this, args);
            }
        }

        private readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>> _saved = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>>();
        public event EventHandler<WarehouseNotificationEventArgs<T>> Saved
        {
            add
            {
                // The lock on the event object keeps concurrent add and remove calls from
                // interleaving; raising does not take it.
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

        private readonly FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>> _deleted = new FastSmartWeakEvent<EventHandler<WarehouseNotificationEventArgs<T>>>();
        public event EventHandler<WarehouseNotificationEventArgs<T>> Deleted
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
    }
}
