/*
 * Base for a fixed-length time slot stored as a period in ticks and an end instant; the start is
 * derived as end minus period. Constructors derive the end from any time through
 * SetIntervalEndFromDate and compute the hash once from that end, so the end must not change
 * later. Equality needs the same end, offset included, and the same period. The ordering operators
 * and CompareTo look at the end first. The nested comparer lets a cache look up an interval from a
 * bare DateTimeOffset.
 */
namespace LorneLix.Data
{
    using System;
    using System.Runtime.Serialization;

    using LorneLix.Comparers;

    [DataContract(Name = "Interval", Namespace = "lornelix.DataContracts")]
    public abstract class Interval : IInterval, IEquatable<Interval>, IComparable<Interval>
    {
        /// <summary>
        /// The period length in ticks, fixed at construction.
        /// </summary>
        protected readonly long PeriodTicks;

        /// <summary>
        /// Only the end is a data member. Data-contract deserialization does not run constructors,
        /// so PeriodTicks and hashCode stay 0 on a deserialized object until a subclass's
        /// GetRealObject replaces it.
        /// </summary>
        [DataMember(Name = "IntervalEnd")]
        protected DateTimeOffset intervalEndField;

        /// <summary>
        /// A cached hash of the end only. Intervals with the same end but different periods share a
        /// hash, which is allowed because Equals still separates them.
        /// </summary>
        protected int hashCode;

        private Interval()
        {
            
        }

        /// <summary>
        /// Gives the first slot, ending one period after DateTimeOffset.MinValue.
        /// </summary>
        protected Interval(TimeSpan period) : this(period, DateTimeOffset.MinValue + period)
        {
        }

        /// <summary>
        /// Copies the other interval's end and re-derives it for this period.
        /// </summary>
        protected Interval(TimeSpan period, Interval interval) : this(period, interval.intervalEndField)
        {
            if (interval == null)
            {
                throw new ArgumentNullException("interval");
            }
        }

        /// <summary>
        /// PeriodTicks must be set before SetIntervalEndFromDate reads it, and the hash is taken
        /// only once the end is final. Because SetIntervalEndFromDate is virtual, an override runs
        /// before the subclass constructor body.
        /// </summary>
        public Interval(TimeSpan period, DateTimeOffset time)
        {
            PeriodTicks = period.Ticks;
            SetIntervalEndFromDate(time);
            hashCode = intervalEndField.GetHashCode();
        }

        public TimeSpan Period
        {
            get { return TimeSpan.FromTicks(PeriodTicks); }
        }

        public DateTimeOffset IntervalStart
        {
            // For example, an end of 10:05 with a five-minute period gives a start of 10:00.
            get { return IntervalEnd.AddTicks(-PeriodTicks); }
        }

        protected virtual void SetIntervalEndFromDate(DateTimeOffset time)
        {
            // Passes the raw time and the period in ticks to DateTimeHelper.RoundUpToNearest;
            // subclasses may override how the end is set.
            intervalEndField = DateTimeHelper.RoundUpToNearest(time, PeriodTicks);
        }

        public DateTimeOffset IntervalEnd
        {
            get { return intervalEndField; }
        }

        public override string ToString()
        {
            // The round-trip "o" format, which keeps the offset.
            return IntervalEnd.ToString("o");
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            // An object that is not an Interval becomes null through as, giving false.
            return Equals(obj as Interval);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public bool Equals(Interval other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // EqualsExact requires the same instant and the same offset, so 10:00+00:00 and
            // 11:00+01:00 are unequal here even though they are the same moment.
            if (!intervalEndField.EqualsExact(other.intervalEndField))
            {
                return false;
            }

            if (!PeriodTicks.Equals(other.PeriodTicks))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The reference check makes two nulls equal, and the casts to object avoid recursing into
        /// this operator.
        /// </summary>
        public static bool operator ==(Interval a, Interval b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(Interval a, Interval b)
        {
            return !(a == b);
        }

        /// <summary>
        /// A null operand sorts below any interval, so two nulls give true here while &gt; gives
        /// false.
        /// </summary>
        public static bool operator <(Interval a, Interval b)
        {
            if (a == null)
            {
                return true;
            }

            if (b == null)
            {
                return false;
            }

            // Only ends are compared, and DateTimeOffset ordering uses UTC instants, unlike
            // Equals, which also requires matching offsets.
            return a.intervalEndField < b.intervalEndField;
        }

        public static bool operator <=(Interval a, Interval b)
        {
            if (a == null)
            {
                return true;
            }

            if (b == null)
            {
                return false;
            }

            return a.intervalEndField <= b.intervalEndField;
        }

        public static bool operator >(Interval a, Interval b)
        {
            if (a == null)
            {
                return false;
            }

            if (b == null)
            {
                return true;
            }

            return a.intervalEndField > b.intervalEndField;
        }

        public static bool operator >=(Interval a, Interval b)
        {
            if (a == null)
            {
                return false;
            }

            if (b == null)
            {
                return true;
            }

            return a.intervalEndField >= b.intervalEndField;
        }

        /// <summary>
        /// A null other makes this return -1, placing null after this instance, which is the
        /// reverse of the operators.
        /// </summary>
        public int CompareTo(IInterval other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (other == null)
            {
                return -1;
            }

            // Ends are compared first. A tie is broken by start, so of two slots ending together
            // the longer one, with the earlier start, sorts first.
            var compare = intervalEndField.CompareTo(other.IntervalEnd);
            if (compare != 0)
            {
                return compare;
            }

            return this.IntervalStart.CompareTo(other.IntervalStart);
        }

        public int CompareTo(Interval other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (other == null)
            {
                return -1;
            }

            var compare = intervalEndField.CompareTo(other.intervalEndField);
            if (compare != 0)
            {
                return compare;
            }

            return this.IntervalStart.CompareTo(other.IntervalStart);
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return 0;
            }

            if (obj == null)
            {
                return -1;
            }

            // A non-null object that is not an Interval throws ArgumentException.
            var other = obj as Interval;
            if (other != null)
            {
                return this.CompareTo(other);
            }

            throw new ArgumentException("Object is not an Interval");
        }

        /// <summary>
        /// Lets a hash-based cache match an Interval against a bare time. An interval's hash is the
        /// hash of its end, and the proxy hash is the hash of the time, so a time equal to an end
        /// lands in the same bucket.
        /// </summary>
        public class IntervalDateTimeOffsetEqualityComparer : IProxyEqualityComparer<Interval, DateTimeOffset>, System.Collections.IEqualityComparer
        {
            public bool Equals(Interval x, DateTimeOffset y)
            {
                // DateTimeOffset.Equals compares only the UTC instant, which is looser than the
                // EqualsExact used by Interval.Equals.
                return x.IntervalEnd.Equals(y);
            }

            public int GetHashCode(Interval obj)
            {
                return obj.hashCode;
            }

            public int GetProxyHashCode(DateTimeOffset obj)
            {
                return obj.GetHashCode();
            }

            public bool Equals(Interval x, Interval y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                // Returns false when only x is null; a null y reaches Interval.Equals, which also
                // returns false.
                if (x == null)
                {
                    return false;
                }

                return x.Equals(y);
            }

            bool System.Collections.IEqualityComparer.Equals(object x, object y)
            {
                // Arguments that are not Intervals throw InvalidCastException from the casts.
                return Equals((Interval)x, (Interval)y);
            }

            int System.Collections.IEqualityComparer.GetHashCode(object obj)
            {
                return GetHashCode((Interval)obj);
            }
        }
    }
}
