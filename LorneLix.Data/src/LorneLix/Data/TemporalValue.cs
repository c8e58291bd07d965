using System;
using System.Collections.Generic;

namespace LorneLix.Data
{
    /// <summary>
    /// An immutable time and value pair. Empty is a unique sentinel that never equals anything but
    /// itself.
    /// </summary>
    public class TemporalValue<T> : IEquatable<TemporalValue<T>>
    {
        // global empty value
        public static readonly TemporalValue<T> Empty;
        private readonly DateTimeOffset _Time;
        private readonly T _Value;

        static TemporalValue()
        {
            Empty = new TemporalValue<T>();
        }

        private TemporalValue()
        {
        }

        public TemporalValue(DateTimeOffset time, T value)
        {
            this._Time = time;
            this._Value = value;
        }

        public DateTimeOffset Time { get { return _Time; } }
        public T Value { get { return _Value; } }

        public bool IsEmpty() { return ReferenceEquals(this, Empty); }

        #region IEquatable<TemporalValue<T>> Members

        public bool Equals(TemporalValue<T> other)
        {
            // Goes through the == operator, which holds the real comparison logic.
            return this == other;
        }

        #endregion

        public override bool Equals(Object obj)
        {
            if(obj == null) return false;
            if(this.GetType() != obj.GetType()) return false;

            var a = (TemporalValue<T>)obj;
            return Equals(a);
        }

        public static bool operator ==(TemporalValue<T> a, TemporalValue<T> b)
        {
            // if references to a and b are null, let object.ReferenceEquals determine instead
            if(ReferenceEquals(a, b)) return true;

            // one is null, other is not
            if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

            // After the reference check, Empty is unequal to every other instance, even one
            // holding default time and value.
            if(ReferenceEquals(a, Empty) || ReferenceEquals(b, Empty)) return false;

            if(a.GetType() != b.GetType()) return false;
            // Uses DateTimeOffset.Equals, which compares instants only, so different offsets for
            // the same moment are equal. TemporalContext instead compares exactly.
            if(!a.Time.Equals(b.Time)) return false;
            // A null Value in either instance is compared without throwing.
            if(!EqualityComparer<T>.Default.Equals(a.Value, b.Value)) return false;

            return true;
        }

        public static bool operator !=(TemporalValue<T> a, TemporalValue<T> b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // A null Value hashes as zero, and that includes Empty when T is a reference type.
            return Time.GetHashCode() ^ EqualityComparer<T>.Default.GetHashCode(Value);
        }

        public override String ToString()
        {
            return this.IsEmpty() ? string.Empty : String.Format("{0} : {1}", Time, Value);
        }
    }
}
