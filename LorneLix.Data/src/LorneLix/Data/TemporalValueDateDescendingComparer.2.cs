/*
 * Sorts temporal values by time, newest first; empty values go after all dated ones, and null
 * references go after everything, empty values included.
 */
using System;
using System.Collections.Generic;
using lornelix.Comparers;

namespace lornelix.Data
{
	/// <typeparam name="T"></typeparam>
	public class TemporalValueDateDescendingComparer<T> : Comparer<TemporalValue<T>>
	{		
		/// <summary>
		/// Reverse compares of time
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public override int Compare(TemporalValue<T> x, TemporalValue<T> y)
		{
			if ((object)x == null && (object)y == null)
			{
				return 0;
			}

			if ((object)x == null)
			{
				return 1;
			}

			if ((object)y == null)
			{
				return -1;
			}

			if (x.IsEmpty() && y.IsEmpty())
			{
				return 0;
			}

			if (x.IsEmpty())
			{
				return 1;
			}

			if (y.IsEmpty())
			{
				return -1;
			}

			// The arguments are swapped so a later time sorts first: x at 10:05 and y at 10:00
			// give a negative result.
			return y.Time.CompareTo(x.Time);
		}
	}
}
