/*
 * Represents one 24-hour slot identified by its end instant, on top of the generic interval base,
 * which derives that end from whatever time it is given. Get builds a candidate and returns what
 * InternCache.GetReference hands back. GetRealObject sends deserialized objects through the same
 * Get. The nested iterator is the factory given to the base, so Next, Previous and OffsetBy on a
 * day slot call back into Get.
 */
namespace LorneLix.Data
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Name = "DayInterval", Namespace = "lornelix.DataContracts")]
    public class DayInterval : Interval<DayInterval>, IEquatable<DayInterval>, IObjectReference
    {
        /// <summary>
        /// One instance is shared by every DayInterval and passed to the base constructor, which
        /// uses it for all neighbour lookups.
        /// </summary>
        private static readonly DayIntervalItterator ItteratorInstance = new DayIntervalItterator();

        private static readonly TimeSpan _IntervalDuration = TimeSpan.FromHours(24);

        /// <summary>
        /// Re-derives a day slot from the end of another interval, which may have a different
        /// period, for example a five-minute slot.
        /// </summary>
        public DayInterval(Interval interval) : base(ItteratorInstance, _IntervalDuration, interval)
        {
            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }
        }

        public DayInterval(DateTimeOffset time) : base(ItteratorInstance, _IntervalDuration, time)
        {
        }

        /// <summary>
        /// Only the end instant is compared, using EqualsExact, so the UTC moment and the offset
        /// must both match. The period is not checked because every DayInterval shares the same 24
        /// hours.
        /// </summary>
        public bool Equals(DayInterval other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (!this.intervalEndField.EqualsExact(other.intervalEndField))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The hash is computed once in the base constructor from the end instant.
        /// </summary>
        public override int GetHashCode()
        {
            return this.hashCode;
        }

        /// <summary>
        /// The temporary instance is passed to InternCache.GetReference, and that call's result is
        /// returned rather than the temporary.
        /// </summary>
        public static DayInterval Get(DateTimeOffset time)
        {
            var tmp = new DayInterval(time);

            return LorneLix.Caching.InternCache<DayInterval>.GetReference(tmp);
        }

        /// <summary>
        /// After deserialization the runtime replaces the deserialized object with the one returned
        /// here, so deserialized days go through Get like any other.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            return Get(intervalEndField);
        }

        public class DayIntervalItterator : IIntervalFactory<DayInterval>
        {
            public TimeSpan Period
            {
                get { return DayInterval._IntervalDuration; }
            }

            public DayInterval GetNext(DayInterval current)
            {
                return current.Next();
            }

            public DayInterval GetPrevious(DayInterval current)
            {
                return current.Previous();
            }

            public DayInterval Create(DateTimeOffset date)
            {
                return Get(date);
            }

            public int GetCountBetween(DayInterval start, DayInterval end)
            {
                // Counts whole days between the two ends by integer tick division. Ends three days
                // apart give 2,592,000,000,000 / 864,000,000,000 = 3. Partial days truncate toward
                // zero, and the result is negative when end precedes start.
                return (int)((end.intervalEndField - start.intervalEndField).Ticks / _IntervalDuration.Ticks);
            }
        }
    }
}
