using System;
using System.Runtime.Serialization;
using lornelix.Comparers;

namespace lornelix.Data
{
    /// <summary>
    /// An Interval always is of length Period. And has a start (inclusive) and end (exclusive).
    /// So once an Interval is constructed, say {2014-05-15 00:07:43, 1 minute},
    /// it's IntervalStart is 2014-05-15 00:07:00 and IntervalEnd is 2014-05-15 00:08:00
    /// </summary>
    [DataContract(Name = "Interval", Namespace = "lornelix.DataContracts")]
    public abstract class Interval : IInterval, IComparable<IInterval>, IComparable, IEquatable<Interval>, IComparable<Interval>
	{
		/// <summary>
		/// Not a data member; only IntervalEnd is written by the serializer.
		/// </summary>
		protected readonly long PeriodTicks;
	    [DataMember(Name = "IntervalEnd")] protected DateTimeOffset intervalEndField;
	    /// <summary>
	    /// Cached in the constructor and after deserialization from the end, the same value Equals compares. Not
	    /// serialized.
	    /// </summary>
	    protected int hashCode;

		/// <summary>
		/// Private constructor used for deserialization which happens in base type
		/// </summary>
		private Interval()
		{
		}

		[OnDeserialized]
		private void OnDeserializedSetHash(StreamingContext context)
		{
			hashCode = intervalEndField.GetHashCode();
		}

        /// <summary>
        /// Constructs an interval of the supplied Period, where the IntervalEnd is the smallest multiple of the Period starting from MinValue greater than or equal to MinValue plus Period 
        /// </summary>
        /// <param name="period">The TimeSpan length of the interval</param>
        protected Interval(TimeSpan period)
            : this(period, DateTimeOffset.MinValue + period)
		{
		}

        /// <summary>
        /// Constructs an interval of the supplied Period. Snaps the intervalEnd of the supplied Interval to the greater multiple of the period.
        /// That is Constructing from 1minute interval {2014-05-15 00:08:00, 1 minute} with a new period of 5 minutes will result in an Interval of {2014-05-15 00:10:00, 5 minutes}. 
        /// </summary>
        /// <param name="period">The TimeSpan length of the interval</param>
        /// <param name="interval">The source interval from which to copy the IntervalEnd</param>
        protected Interval(TimeSpan period, Interval interval) : this(period, interval.intervalEndField)
		{
		}

	    /// <summary>
		/// Constructs an interval of the supplied Period. Snaps the time to the greater multiple of the period.
		/// That is Constructing an interval for 2014-05-15 00:07:43 with a 1 minute period will result in an Interval {2014-05-15 00:08:00, 1 minute}. 
	    /// </summary>
	    /// <param name="period">The TimeSpan length of the interval</param>
	    /// <param name="time">The initial time that the interval represents, will be snapped to a clean multiple of the interval.</param>
	    public Interval(TimeSpan period, DateTimeOffset time)
	    {
	        // Must be set before the end is computed, because the rounding, including any override
	        // called from here, reads PeriodTicks.
	        PeriodTicks = period.Ticks;
            SetIntervalEndFromDate(time);
            // Taken only after the end is final; changing the end later would leave this hash
            // stale.
            hashCode = intervalEndField.GetHashCode();
        }

        /// <summary>
        /// The Time Length of the Interval
        /// </summary>
        public TimeSpan Period { get { return TimeSpan.FromTicks(PeriodTicks); } }

        /// <summary>
        /// The beginning of the interval - inclusive.
        /// </summary>
        public DateTimeOffset IntervalStart { get { return IntervalEnd.AddTicks(-PeriodTicks); } }

        /// <summary>
        /// Sets the current interval instance from the supplied date. Rounds up to the nearest interval period. Could be optimized in derived classes, e.g. MinutelyInterval.
        /// This method exists to support differing Calendars should only be called by derived classes constructors. Callers of derived classes should use the constructors.
        /// </summary>
        /// <param name="time"></param>
	    protected virtual void SetIntervalEndFromDate(DateTimeOffset time)
	    {
            // An override must assign intervalEndField, since the constructor hashes it right
            // after this call.
            intervalEndField = DateTimeHelper.RoundUpToNearest(time, PeriodTicks);
	    }

	    public DateTimeOffset IntervalEnd { get { return intervalEndField; } }

        /// <summary>
        /// Returns the IntervalEnd in round-trip format.
        /// </summary>
        public override string ToString()
        {
            // The period is not part of the text, so intervals of different periods ending
            // together print the same, e.g. 2014-05-15T00:10:00.0000000+00:00.
            return IntervalEnd.ToString("o");
        }

        /// <summary>
        /// Returns true if obj is an Interval with an identical intervalStart
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if the argument is an Interval for the same interval as this one.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (ReferenceEquals(null, obj))
                return false;
            return Equals(obj as Interval);
        }

        /// <summary>
        /// Returns hash code of the Base Interval struct
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return hashCode;
        }

        /// <summary>
        /// Implements IEquatable strongly typed Equals to avoid boxing
        /// </summary>
        /// <param name="other">Interval to compare against</param>
        /// <returns>True if the argument is an Interval for the same interval as this one.</returns>
        public bool Equals(Interval other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (ReferenceEquals(null, other))
                return false;
            // EqualsExact also requires the same offset, so one instant written with different
            // offsets is not equal. The hash uses the instant alone, which keeps equal objects
            // hashing alike.
            if (!intervalEndField.EqualsExact(other.intervalEndField))
                return false;
            // A one-minute and a five-minute interval both ending at 00:10 are different
            // intervals.
            if (!PeriodTicks.Equals(other.PeriodTicks))
                return false;
            return true;
        }

        /// <summary>
        /// Performs boxing-free equality test that IComparable doesn't.
        /// </summary>
        /// <param name="a">First interval to compare</param>
        /// <param name="b">Second interval to compare</param>
        /// <returns>true if the interval base intervalStarts are equal, otherwise false</returns>
        public static bool operator ==(Interval a, Interval b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }

        /// <summary>
        /// Performs boxing-free inequality test that IComparable doesn't.
        /// </summary>
        /// <param name="a">First interval to compare</param>
        /// <param name="b">Second interval to compare</param>
        /// <returns>true if the interval base intervalStarts are not equal, otherwise false</returns>
        public static bool operator !=(Interval a, Interval b)
        {
            return !(a == b);
        }

        public static bool operator <(Interval a, Interval b)
        {
            // Null orders below any interval in these operators.
            if (a == null)
                return true;
            if (b == null)
                return false;
            // Compares end instants only: the offset is ignored, and so is the period, which
            // CompareTo uses as a tie-break.
            return a.intervalEndField < b.intervalEndField;
        }

        public static bool operator <=(Interval a, Interval b)
        {
            if (a == null)
                return true;
            if (b == null)
                return false;
            return a.intervalEndField <= b.intervalEndField;
        }

        public static bool operator >(Interval a, Interval b)
        {
            if (a == null)
                return false;
            if (b == null)
                return true;
            return a.intervalEndField > b.intervalEndField;
        }

        public static bool operator >=(Interval a, Interval b)
        {
            if (a == null)
                return false;
            if (b == null)
                return true;
            return a.intervalEndField >= b.intervalEndField;
        }
      

        /// <summary>
        /// Implements IComparable<IInterval> for IList<IInterval> support and to avoid boxing of ValueTypes.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(IInterval other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            // Here a non-null instance orders before null.
            if (other == null)
                return -1;
            // Works for any IInterval by reading its public IntervalEnd and IntervalStart.
            var compare = intervalEndField.CompareTo(other.IntervalEnd);
            if (compare != 0) return compare;
            // With equal ends the longer period starts earlier and sorts first, e.g. a 5-minute
            // interval from 00:05 before a 1-minute one from 00:09, both ending 00:10.
            return IntervalStart.CompareTo(other.IntervalStart);
        }

        /// <summary>
        /// Implements IComparable<Interval> for List<Interval> support and to avoid boxing of ValueTypes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(Interval other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (other == null)
                return -1;
            var compare = intervalEndField.CompareTo(other.intervalEndField);
            if (compare != 0) return compare;
            return IntervalStart.CompareTo(other.IntervalStart);
        }

        /// <summary>
        /// Implements IComparable for base type support used by SortedDictionary and SortedList. Avoids boxing IComparable value types.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(Object obj)
        {
            if (ReferenceEquals(this, obj))
                return 0;
            if (obj == null)
                return -1;
            var lit = obj as Interval;
            if (!ReferenceEquals(lit, null))
                return CompareTo(lit);
            // Anything other than an Interval or null cannot be ordered against this one.
            throw new ArgumentException("Object is not an Interval");
        }

        /// <summary>
        /// Lets a hash collection keyed by Interval be searched with a bare end time.
        /// GetProxyHashCode must equal GetHashCode for the matching interval, which holds because
        /// hashCode is the end's own hash.
        /// </summary>
        public class IntervalDateTimeOffsetEqualityComparer : IProxyEqualityComparer<Interval, DateTimeOffset>, System.Collections.Generic.IEqualityComparer<Interval>, System.Collections.IEqualityComparer
        {

            public bool Equals(Interval x, DateTimeOffset y)
            {
                // Matches on the instant only, ignoring offset and period, so keys of different
                // periods can all match one end time.
                return x.intervalEndField.Equals(y);
            }

            public int GetHashCode(Interval obj)
            {
                return obj.hashCode;
            }

            public int GetProxyHashCode(DateTimeOffset obj)
            {
                return obj.GetHashCode();
            }

            public bool Equals(Interval x, Interval y) {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                // x is non-null here; a null y makes Equals return false.
                return x.Equals(y);
            }

            bool System.Collections.IEqualityComparer.Equals(object x, object y) {
                // Non-Interval arguments throw InvalidCastException from the cast.
                return Equals((Interval)x, (Interval)y);
            }

            int System.Collections.IEqualityComparer.GetHashCode(object obj) {
                return GetHashCode((Interval)obj);
            }
        }
    }
}
