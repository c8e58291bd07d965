/*
 * Orders nullable values with values before nulls. Two nulls compare equal, a value sorts ahead of
 * null, and two values use T's CompareTo, so sorting 3, null, 1 gives 1, 3, null.
 */
namespace LorneLix.Data
{
    using System.Collections.Generic;

    public class NullableComparer<T> : IComparer<T?>
            where T : struct, System.IComparable<T>
    {
        public int Compare(T? x, T? y)
        {
            if (!x.HasValue && !y.HasValue)
            {
                return 0;
            }

            if (x.HasValue && !y.HasValue)
            {
                return -1;
            }

            if (y.HasValue && !x.HasValue)
            {
                return 1;
            }

            return x.Value.CompareTo(y.Value);
        }
    }
}
