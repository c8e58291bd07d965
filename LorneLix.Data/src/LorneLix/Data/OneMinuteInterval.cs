/*
 * Provides one-minute intervals as shared instances. Get looks up an interval for a time in
 * InternCache and, only when none matches, builds one and interns it, so callers asking for the
 * same minute share one reference. The nested factory gives the Interval base its one-minute
 * period and routes Create back through Get. GetRealObject does the same during deserialization,
 * so a deserialized copy is swapped for the cached instance. Equality compares intervalEndField
 * exactly.
 */
using System;
using System.Runtime.Serialization;
using LorneLix.Caching;
using LorneLix.Comparers;

namespace LorneLix.Data
{
    [DataContract(Name = "OneMinuteInterval", Namespace = "lornelix.DataContracts")]
    public class OneMinuteInterval : Interval<OneMinuteInterval>, IEquatable<OneMinuteInterval>, IObjectReference
    {
        public static readonly IIntervalFactory<OneMinuteInterval> FactoryInstance = new OneMinuteIntervalFactory();

        private static readonly TimeSpan _IntervalDuration = TimeSpan.FromMinutes(1.0);
        private static readonly Interval.IntervalDateTimeOffsetEqualityComparer comparer = new Interval.IntervalDateTimeOffsetEqualityComparer();

        public static OneMinuteInterval Get(DateTimeOffset time)
        {
            // The time is the lookup key, matched through comparer. The lambda runs only when no
            // entry matches, and its result also goes through GetReference, so an equal interval
            // already cached there is returned instead of the new one.
            OneMinuteInterval result = InternCache<OneMinuteInterval>.GetReferenceByProxy(time, comparer, t =>
                {
                    OneMinuteInterval interval = new OneMinuteInterval(t);
                    return InternCache<OneMinuteInterval>.GetReference(interval);
                });

            return result;
        }

        public OneMinuteInterval(DateTimeOffset pointInTime)
            : base(FactoryInstance, _IntervalDuration, pointInTime)
        {
        }

        private class OneMinuteIntervalFactory : IIntervalFactory<OneMinuteInterval>
        {
            #region IIntervalFactory<OneMinuteInterval> Members

            public TimeSpan Period
            {
                get { return _IntervalDuration; }
            }

            public OneMinuteInterval GetNext(OneMinuteInterval current)
            {
                return current.Next();
            }

            public OneMinuteInterval GetPrevious(OneMinuteInterval current)
            {
                return current.Previous();
            }

            public OneMinuteInterval Create(DateTimeOffset date)
            {
                return Get(date);
            }

            public int GetCountBetween(OneMinuteInterval start, OneMinuteInterval end)
            {
                // Counts whole minutes between the two intervalEndField values, truncating toward
                // zero: ends five minutes apart give 5, and an end earlier than the start gives a
                // negative count.
                return (int)((end.intervalEndField - start.intervalEndField).Ticks / OneMinuteInterval._IntervalDuration.Ticks);
            }

            #endregion
        }

        #region IEquatable<OneMinuteInterval> Members

        public bool Equals(OneMinuteInterval other)
        {
            // use exact object match shortcut
            if(object.ReferenceEquals(this, other)) return true;

            // other is null, how can they be equal
            if(Object.ReferenceEquals(other, null)) return false;

            // need to use .EqualsExact instead of ==
            // to avoid infinite recursion
            if(!this.intervalEndField.EqualsExact(other.intervalEndField)) return false;

            return true;
        }

        #endregion

        #region IObjectReference Members

        public object GetRealObject(StreamingContext context)
        {
            // Resolve the object from the it's serialized data
            return Get(this.intervalEndField);
        }

        #endregion
    }
}
