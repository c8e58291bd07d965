/*
 * Nullable-decimal sum that skips nulls and returns null only when no value was present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Data.Extensions
{
  public static class Linq
  {
    public static decimal? SumNullable<TSource>(
      this IEnumerable<TSource> source,
      Func<TSource, decimal?> selector)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      if (selector == null)
      {
        throw new ArgumentNullException("selector");
      }

      return source
        .Select(selector)
        .SumNullable();
    }

    /// <summary>
    /// Examples: {1, null, 2} gives 3, while {null, null} and an empty sequence give null rather
    /// than 0. Decimal addition throws OverflowException if the total goes out of range.
    /// </summary>
    public static decimal? SumNullable(this IEnumerable<decimal?> source)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      bool hasValue = false;
      decimal sum = default(decimal);
      foreach (decimal? value in source)
      {
        if (value.HasValue)
        {
          sum += value.Value;
          hasValue = true;
        }
      }

      if (hasValue)
      {
        return sum;
      }
      return null;
    }
  }
}
