/*
 * Represents a five-minute slot identified by its end instant, shaped like the day slot but with a
 * two-step lookup. Get first asks InternCache for an instance matching the raw time through a
 * proxy comparer, and only the supplied lambda builds and interns a new instance. The private
 * factory is handed to the base, so Next, Previous and OffsetBy obtain slots through Get.
 * GetRealObject routes deserialized instances through Get as well.
 */
namespace LorneLix.Data
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Name = "FiveMinuteInterval", Namespace = "lornelix.DataContracts")]
    public class FiveMinuteInterval : Interval<FiveMinuteInterval>, IEquatable<FiveMinuteInterval>, IObjectReference
    {
        /// <summary>
        /// The same public instance is passed to every slot's base constructor.
        /// </summary>
        public static readonly IIntervalFactory<FiveMinuteInterval> FactoryInstance = new FiveMinuteIntervalFactory();

        private static readonly TimeSpan _IntervalDuration = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Matches a cached interval against a bare DateTimeOffset by comparing IntervalEnd with
        /// that time.
        /// </summary>
        private static readonly IntervalDateTimeOffsetEqualityComparer comparer = new IntervalDateTimeOffsetEqualityComparer();

        /// <summary>
        /// The comparer matches only a time equal to some interval's end. An unaligned time such as
        /// 10:03 cannot match through it, and the lambda derives the slot end and interns the
        /// result.
        /// </summary>
        public static FiveMinuteInterval Get(DateTimeOffset time)
        {
            var interval = LorneLix.Caching.InternCache<FiveMinuteInterval>
                .GetReferenceByProxy(time, comparer,
                                     t =>
                                      {
                                          var tmp = new FiveMinuteInterval(t);
                                          return LorneLix.Caching.InternCache<FiveMinuteInterval>.GetReference(tmp);
                                      });

            return interval;
        }


        public FiveMinuteInterval(Interval interval) : base(FactoryInstance, _IntervalDuration, interval)
        {
            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }
        }

        public FiveMinuteInterval(DateTimeOffset time) : base(FactoryInstance, _IntervalDuration, time)
        {
        }

        /// <summary>
        /// Only the end is compared, with EqualsExact, so the offset must match as well as the
        /// instant.
        /// </summary>
        public bool Equals(FiveMinuteInterval other)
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

        public override int GetHashCode()
        {
            return this.hashCode;
        }

        /// <summary>
        /// Deserialized instances are swapped for the result of Get on their stored end.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            return Get(intervalEndField);
        }

        private class FiveMinuteIntervalFactory : IIntervalFactory<FiveMinuteInterval>
        {
            public TimeSpan Period
            {
                get { return FiveMinuteInterval._IntervalDuration; }
            }

            public FiveMinuteInterval GetNext(FiveMinuteInterval current)
            {
                return current.Next();
            }

            public FiveMinuteInterval GetPrevious(FiveMinuteInterval current)
            {
                return current.Previous();
            }

            public FiveMinuteInterval Create(DateTimeOffset date)
            {
                return Get(date);
            }

            public int GetCountBetween(FiveMinuteInterval start, FiveMinuteInterval end)
            {
                // Ends at 10:05 and 10:20 give 15 minutes / 5 minutes = 3. Partial slots truncate,
                // and the result is negative when end comes first.
                return (int)((end.intervalEndField - start.intervalEndField).Ticks / _IntervalDuration.Ticks);
            }
        }
    }
}
