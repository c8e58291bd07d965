using System;
using System.Collections.Generic;
using lornelix.Collections;
using lornelix.Comparers;

namespace lornelix.Data
{
	/// <summary>
	/// Comparer that puts nulls at the end
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class NullableComparer<T> : IComparer<T?>
		where T : struct, IComparable<T>
	{
		/// <summary>
		/// Compares the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		public int Compare(T? x, T? y)
		{
			// Two values compare normally; a value always sorts before null, and two nulls are
			// equal.
			if (x.HasValue && y.HasValue)
			{
				return x.Value.CompareTo(y.Value);
			}
			
			if (!x.HasValue && !y.HasValue)
			{
				return 0;
			}

			return x.HasValue ? -1 : 1;
		}
	}
}
