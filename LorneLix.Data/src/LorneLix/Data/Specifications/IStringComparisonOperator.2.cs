/*
 * A string comparison operator that also supplies a format for SQL LIKE patterns.
 */
using System.Linq.Expressions;

namespace lornelix.Data.Specifications
{
	public interface IStringComparisonOperator : IComparisonOperator<string>
	{
		string SqlLikeFormat { get; }
	}
}
