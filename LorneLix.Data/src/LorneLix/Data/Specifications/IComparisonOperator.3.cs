/*
 * Untyped base for comparison operators that exposes only a Description string.
 */
using System.Linq.Expressions;

namespace lornelix.Data.Specifications
{
	public interface IComparisonOperator 
	{
		string Description { get; }
	}
}
