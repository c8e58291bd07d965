/*
 * A five minute interval whose instances come from Get, which looks them up in InternCache by time
 * and builds and interns a new one on a miss. A private factory, shared by every instance through
 * FactoryInstance, supplies the period and turns Create into Get and GetNext and GetPrevious into
 * the interval's own Next and Previous. Equality rests on the exact end time, and deserialization
 * swaps each object it reads for the one Get returns.
 */
using System.Runtime.Serialization;
using lornelix.Caching;
using System;
using lornelix.Comparers;

namespace lornelix.Data {
    /// <summary>
    /// Represents a five minute wide interval.
    /// </summary>
    [DataContract(Name = "FiveMinuteInterval", Namespace = "lornelix.DataContracts")]
    public class FiveMinuteInterval : Interval<FiveMinuteInterval>, IEquatable<FiveMinuteInterval>, IObjectReference {

        public static readonly IIntervalFactory<FiveMinuteInterval> FactoryInstance = new FiveMinuteIntervalFactory();


        private static readonly TimeSpan _IntervalDuration = TimeSpan.FromMinutes(5);

        private static readonly IntervalDateTimeOffsetEqualityComparer comparer = new IntervalDateTimeOffsetEqualityComparer();

        public static FiveMinuteInterval Get(DateTimeOffset time) {
            return InternCache<FiveMinuteInterval>.GetReferenceByProxy(time, comparer, t => InternCache<FiveMinuteInterval>.GetReference(new FiveMinuteInterval(t)));
        }
        
        private class FiveMinuteIntervalFactory : IIntervalFactory<FiveMinuteInterval>, IIterator<FiveMinuteInterval> {

            public TimeSpan Period {
                get {
                    return _IntervalDuration;
                }
            }

            public FiveMinuteInterval GetNext(FiveMinuteInterval current) {
                return current.Next();
            }

            public FiveMinuteInterval GetPrevious(FiveMinuteInterval current) {
                return current.Previous();
            }

            public FiveMinuteInterval Create(DateTimeOffset date) {
                return Get(date);
            }

            public int GetCountBetween(FiveMinuteInterval start, FiveMinuteInterval end) {
                // Counts whole periods between the two end times and drops any part period. Ends
                // of 10:05 and 10:20 are 15 minutes apart, which gives 3.
                return (int)((end.intervalEndField - start.intervalEndField).Ticks / _IntervalDuration.Ticks);
            }
            
        }


        public FiveMinuteInterval(Interval interval) : base(FactoryInstance, _IntervalDuration, interval) { }


        public FiveMinuteInterval(DateTimeOffset time)
            : base(FactoryInstance, _IntervalDuration, time) { }

        public bool Equals(FiveMinuteInterval other) {
            if (ReferenceEquals(this, other)) { return true; }
            if (ReferenceEquals(other, null)) { return false; }

            // EqualsExact also requires the same offset, so the same instant at two different
            // offsets is unequal.
            if (!this.intervalEndField.EqualsExact(other.intervalEndField)) { return false; }
            return true;
        }

        public override int GetHashCode() {
            return hashCode;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "IObjectRference methods can't be static :-(")]
        public object GetRealObject(StreamingContext context) {
            return FiveMinuteInterval.Get(intervalEndField);
        }
    }
}
