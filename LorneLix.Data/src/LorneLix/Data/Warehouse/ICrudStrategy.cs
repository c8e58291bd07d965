/*
 * A Guid-keyed storage back end that creates writers, opens readers, deletes, lists ids and
 * records load failures.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorneLix.Data.Warehouse
{
	public interface ICrudStrategy
	{
		TextWriter Create(Guid id, string name);
		TextReader Read(Guid id);
		void Delete(Guid id);
		IEnumerable<Guid> GetAll();
		void FailedToLoad(Guid id);
	}
}
