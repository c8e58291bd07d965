/*
 * An item kept in a warehouse, identified by a Guid and carrying a name.
 */
using System;

namespace LorneLix.Data.Warehouse
{
	public interface IWarehouseable
	{
		Guid Id { get; }
		string Name { get; }
	}
}
