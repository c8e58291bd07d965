/*
 * Records who holds a settings lock, on which machine and since when, and defines value equality
 * over these three fields. Equals, GetHashCode and the == and != operators are meant to agree, so
 * two instances that differ only in the letter case of the user or machine name count as the same
 * lock.
 */
using System;

namespace lornelix.Settings
{
    [Serializable()]
    public class SettingLockInfo : IEquatable<SettingLockInfo>
    {
        public string LockHeldBy { get; set; }

        public string LockHeldOnMachine { get; set; }

        public DateTimeOffset LockTakenAt { get; set; }

        public SettingLockInfo(string lockHeldBy, string lockHeldOnMachine, DateTimeOffset lockTakenAt)
        {
            this.LockHeldBy = lockHeldBy;
            this.LockHeldOnMachine = lockHeldOnMachine;
            this.LockTakenAt = lockTakenAt;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            return this.Equals((SettingLockInfo)obj);
        }

        public override int GetHashCode()
        {
            // The names are uppercased before hashing so that values differing only in case get
            // the same hash code, as the case-insensitive Equals requires.
            var lockHeldBy = LockHeldBy == null ? null : LockHeldBy.ToUpperInvariant();
            var lockHeldOnMachine = LockHeldOnMachine == null ? null : LockHeldOnMachine.ToUpperInvariant();
            return HashCodeHelper.ComputeHashCode(lockHeldBy, lockHeldOnMachine, LockTakenAt);
        }

        public bool Equals(SettingLockInfo other)
        {
            // The cast sends this null check through the == operator below, which returns false
            // for a null argument without calling Equals again.
            if (other == (SettingLockInfo)null)
            {
                return false;
            }

            var caseInsensitiveEqualityComparer = StringComparer.OrdinalIgnoreCase;

            if (!caseInsensitiveEqualityComparer.Equals(this.LockHeldOnMachine, other.LockHeldOnMachine))
            {
                return false;
            }


            if (!caseInsensitiveEqualityComparer.Equals(this.LockHeldBy, other.LockHeldBy))
            {
                return false;
            }

            // DateTimeOffset compares the UTC instant, so the same moment recorded with different
            // offsets still counts as equal.
            if (this.LockTakenAt != other.LockTakenAt)
            {
                return false;
            }


            return true;
        }


        public static bool operator ==(SettingLockInfo left, SettingLockInfo right)
        {
            //this helps sort out null references
            if (Object.ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object stop this check from calling this operator again and recursing.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(SettingLockInfo left, SettingLockInfo right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }
    }
}
