/*
 * A filter over T expressed as a predicate expression. It can be applied to in-memory sequences,
 * optionally with cancellation, and to IQueryable sources, carries a Key, and accepts visitors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace lornelix.Data.Specifications
{
	public interface ISpecification<T>
	{
		string Key { get; }
		void Accept(ISpecificationVisitor<T> visitor);
		IEnumerable<T> Apply(IEnumerable<T> candidates);
        IEnumerable<T> Apply(IEnumerable<T> candidates, CancellationToken cancellationToken);
		IQueryable<T> Apply(IQueryable<T> candidates);
		Expression<Func<T, bool>> Predicate { get; }
	}
}
