using System;

namespace lornelix.Data.Warehouse
{
	public interface IWarehouseable
	{
		Guid Id { get; }
		string Name { get; }
	}
}
