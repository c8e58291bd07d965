/*
 * Describes a time window from Start to End with a current Position inside it. The look-back and
 * look-forward spans are derived from those three values. The constructors build Start and End
 * from a position plus optional history and future spans, and they reject a position outside the
 * window. Equality requires the same type and exactly equal Position, Start and End, offsets
 * included. Empty is a shared instance holding default values.
 */
using System;

namespace LorneLix.Data
{
    public class TemporalContext : IEquatable<TemporalContext>
    {
        public static readonly TemporalContext Empty;

        static TemporalContext()
        {
            Empty = new TemporalContext();
        }

        private TemporalContext()
        {
        }

        protected TemporalContext(TemporalContext context)
            : this(context.Position, context.Start, context.End)
        {
            if(context == null) throw new ArgumentNullException("context");
        }

        public TemporalContext(DateTimeOffset position)
            : this(position, position, position)
        {
        }

        /// <summary>
        /// Start lies history before position and End equals it. Position 10:00 with 15 minutes of
        /// history gives Start 09:45, End 10:00 and a LookbackPeriod of 15 minutes; a negative
        /// history puts Start after position and throws.
        /// </summary>
        public TemporalContext(DateTimeOffset position, TimeSpan history)
            : this(position, position - history, position)
        {
        }

        public TemporalContext(DateTimeOffset position, TimeSpan history, TimeSpan future)
            : this(position, position - history, position + future)
        {
        }

        public TemporalContext(DateTimeOffset position, DateTimeOffset start, DateTimeOffset end)
        {
            // Bounds are inclusive, so a position equal to start or end is accepted.
            if(position < start || position > end)
                throw new ArgumentOutOfRangeException(string.Format("Position must fall between start and end. Start:{1}, Position:{0}, End:{2}", position, start, end));

            if(start > end)
                throw new ArgumentOutOfRangeException(string.Format("Start must be equal to or earlier than end. Start:{0}, End:{1}", start, end));

            Position = position;
            Start = start;
            End = end;
        }

        public DateTimeOffset Position { get; private set; }
        public DateTimeOffset Start { get; private set; }

        public TimeSpan LookbackPeriod
        {
            get
            {
                return Position.Subtract(Start);
            }
        }

        public TimeSpan LookforwardPeriod
        {
            get
            {
                return End.Subtract(Position);
            }
        }

        public DateTimeOffset End { get; private set; }

        public TimeSpan Offset
        {
            get
            {
                return Position.Offset;
            }
        }

        public bool IsEmpty()
        {
            // Only the shared Empty instance counts; another context with the same default values
            // is not empty.
            return ReferenceEquals(this, Empty);
        }

        #region IEquatable<TemporalContext> Members

        public bool Equals(TemporalContext other)
        {
            return this == other;
        }

        #endregion

        public override bool Equals(Object obj)
        {
            if(obj == null) return false;
            if(this.GetType() != obj.GetType()) return false;

            var a = (TemporalContext)obj;
            return Equals(a);
        }

        public static bool operator ==(TemporalContext a, TemporalContext b)
        {
            if(ReferenceEquals(a, b)) return true;

            // one is null, other is not
            if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

            if(a.GetType() != b.GetType()) return false;

            // EqualsExact also requires equal offsets, so the same moment expressed in two time
            // zones makes the contexts unequal.
            if(!a.Position.EqualsExact(b.Position)) return false;
            if(!a.Start.EqualsExact(b.Start)) return false;
            if(!a.End.EqualsExact(b.End)) return false;

            return true;
        }

        public static bool operator !=(TemporalContext a, TemporalContext b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Hashing Position alone agrees with ==, since exactly equal contexts have the same
            // Position.
            return Position.GetHashCode();
        }

        [System.Diagnostics.Contracts.Pure]
        public override String ToString()
        {
            return string.Format("Start: [{0}]. Position: [{1}]. End: [{2}].", Start, Position, End);
        }

        public bool Contains(TemporalContext other)
        {
            if (other == null) throw new ArgumentNullException("other");
            // Only the bounds are compared, and both are inclusive. Position is ignored, so a
            // window from 09:00 to 11:00 contains one from 10:00 to 11:00 whatever either position
            // is.
            if (Start <= other.Start && End >= other.End) return true;
            return false;
        }
    }
}
