/*
 * Stores reference-type items that have an Id and a Name: load all or by id, save and delete, each
 * returning a success flag, with events raised for saves and deletes.
 */
using System;
using System.Collections.Generic;

namespace LorneLix.Data.Warehouse
{
	public interface IWarehouse<T> where T : class, IWarehouseable
	{
		bool LoadAll(out ICollection<T> allItems);
		bool LoadById(Guid id, out T item);
		bool Save(T toSave);
		bool Delete(T toDelete);

        event EventHandler<WarehouseNotificationEventArgs<T>> Saved;
        event EventHandler<WarehouseNotificationEventArgs<T>> Deleted;
	}
}
