/*
 * Sums nullable decimals by skipping nulls, directly or through a selector. Overflow throws
 * OverflowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornelix.Data.Extensions
{
	public static class Linq
	{
		public static decimal? SumNullable<TSource>(
    		this IEnumerable<TSource> source,
    		Func<TSource, decimal?> selector)
		{
		    return source.Select(selector).SumNullable();
		}

		public static decimal? SumNullable(this IEnumerable<decimal?> source)
		{
		    decimal sum = default(decimal);
		    bool hasAny = false;

		    foreach (decimal? value in source)
		    {
		        if (value.HasValue)
		        {
		            checked
					{
						sum += value.Value;
					}
		        
		            hasAny = true;
		        }
		    }

		    // For example, [1.5, null, 2] gives 3.5, while an empty or all-null source gives null
		    // rather than zero.
		    return hasAny ? sum : (decimal?)null;
		}
	}
}
