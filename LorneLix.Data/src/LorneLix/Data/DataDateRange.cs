using System;
using System.ComponentModel.DataAnnotations;

namespace LorneLix.Data
{
    /// <summary>
    /// Represenatation of a date range with some attached data.  2-3 times slower on comparison as the non-generic dated range
    /// </summary>
    public class DataDateRange<T> : DataDateRangeBase<T>
    {
        private readonly T _data;
        private DateTimeOffset _start;
        private DateTimeOffset _end;

        /// <summary>
        /// Creates an instance of DataDateRange that represents a start/end range with some created / calculated data
        /// </summary>
        public DataDateRange(T data, DateTimeOffset start, DateTimeOffset end)
        {
            // Data can never be null, so the comparisons that cast Data and call CompareTo on it
            // need no null check.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            _data = data;
            // Start and End are stored as given, with no check that Start <= End. If End <= Start,
            // the range contains no instant.
            _start = start;
            _end = end;
        }

        /// <summary>
        /// The calculated or extracted data
        /// </summary>
        public override T Data { get { return _data; } }

        public override DateTimeOffset Start => _start;

        public override DateTimeOffset End => _end;
    }
}
