using System;

using lornelix.Data;
namespace lornelix.Data {
    /// <summary>
    /// The identity with interval.
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    /// <typeparam name="TInterval">
    /// </typeparam>
    public abstract class IdentityWithInterval<T, TInterval> : Identity<T>, IIdentityWithInterval<T, TInterval>
        where TInterval : IInterval
    {
        /// <summary> The interval field.</summary>
        protected readonly TInterval IntervalField;

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityWithInterval{T,TInterval}"/> class.
        /// </summary>
        /// <param name="id">
        /// The identifier.
        /// </param>
        /// <param name="interval">
        /// The interval.
        /// </param>
        public IdentityWithInterval(T id, TInterval interval)
            : base(id) {
                // Id and interval together form the identity used by equality and hashing.
                IntervalField = interval;
            }
        

        /// <summary>
        /// Gets the interval.
        /// </summary>
        public virtual TInterval Interval { 
            get { return IntervalField; } 
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public override bool Equals(object obj) {
            // The == here is reference equality on object, not a call to Equals.
            if (this == obj) { return true; }
            return this.Equals(obj as IdentityWithInterval<T, TInterval>);
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The System.Int32.
        /// </returns>
        public override int GetHashCode() {
            // Must agree with Equals, which compares the same two fields.
            return HashCodeHelper.ComputeHashCode(this.IdField, this.IntervalField);
        }
        
        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public virtual bool Equals(IdentityWithInterval<T, TInterval> other) {
            // Reference comparison on both lines, so a null argument reaches the second check
            // rather than recursing.
            if (this == other) { return true; }
            if (other == null) { return false; }

            if (!this.IdField.Equals(other.IdField)) { return false; }
            // Relies on the interval type's own Equals; for FiveMinuteInterval that means the same
            // end time and offset.
            if (!this.IntervalField.Equals(other.IntervalField)) { return false; }
            return true;
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The System.String.
        /// </returns>
        public override string ToString() {
            return string.Format("ID: {0}. Interval: {1}.", this.Id, this.Interval);
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public virtual bool Equals(IIdentityWithInterval<T, TInterval> other) {
            // Any implementation not derived from this class compares unequal.
            return this.Equals(other as IdentityWithInterval<T, TInterval>);
        }
    }
}
