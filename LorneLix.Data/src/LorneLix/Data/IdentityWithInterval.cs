/*
 * Extends Identity with an interval, so two instances are equal only when both the id and the
 * interval are equal, and the hash combines both. Every Equals overload here funnels into the
 * typed Equals(IdentityWithInterval), including the override of Equals(Identity<T>). A plain
 * Identity with the same id therefore compares unequal.
 */
using System;

namespace LorneLix.Data
{
    public abstract class IdentityWithInterval<T, TInterval> : Identity<T>, IIdentityWithInterval<T, TInterval>, IIdentity<T>, IEquatable<IdentityWithInterval<T, TInterval>> where TInterval : IInterval
    {

        /// <summary>
        /// Set once in the constructor and not checked for null.
        /// </summary>
        protected readonly TInterval IntervalField;

        public IdentityWithInterval(T id, TInterval interval) : base(id)
        {
            IntervalField = interval;
        }

        public virtual TInterval Interval
        {
            get { return IntervalField; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return this.Equals(obj as IdentityWithInterval<T, TInterval>);
        }

        public override int GetHashCode()
        {
            // Both fields feed the hash, matching the fields Equals compares.
            return HashCodeHelper.ComputeHashCode(IdField, IntervalField);
        }

        /// <summary>
        /// Checks reference identity and null first, then the id, then the interval; the interval
        /// comparison uses TInterval's own Equals.
        /// </summary>
        public virtual bool Equals(IdentityWithInterval<T, TInterval> other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if ((object)other == null)
            {
                return false;
            }

            if (!IdField.Equals(other.IdField))
            {
                return false;
            }

            if (!IntervalField.Equals(other.IntervalField))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base Equals(IIdentity&lt;T&gt;) calls this virtual overload, so it also reaches the
        /// interval-aware comparison.
        /// </summary>
        public override bool Equals(Identity<T> other)
        {
            return this.Equals(other as IdentityWithInterval<T, TInterval>);
        }

        public override string ToString()
        {
            return String.Format("ID: {0}. Interval: {1}.", this.Id, this.Interval);
        }

        public virtual bool Equals(IIdentityWithInterval<T, TInterval> other)
        {
            return this.Equals(other as IdentityWithInterval<T, TInterval>);
        }
    }
}
