/*
 * Yields the start and then keeps adding the period with no end, so callers must bound it. Each
 * GetEnumerator call restarts from the start, because the running value is local to that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorneLix.Data
{
    public class DateTimeOffsetEnumerator : IEnumerable<DateTimeOffset>
    {
        private readonly TimeSpan _Period;
        private readonly DateTimeOffset _Start;

        public DateTimeOffsetEnumerator(DateTimeOffset start, TimeSpan period)
        {
            _Start = start;
            _Period = period;
        }

        public IEnumerator<DateTimeOffset> GetEnumerator()
        {
            var _Current = _Start;
            yield return _Current;
            while (true)
            {
                // Add throws once the sum passes the DateTimeOffset range, which ends an unbounded
                // enumeration.
                _Current = _Current.Add(_Period);
                yield return _Current;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
