/*
 * Wraps an id of type T so it can be compared, hashed, printed and implicitly converted back to T.
 * Equality, hash and text all come from the id alone.
 */
namespace LorneLix.Data
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Name = "Identity", Namespace = "lornelix.DataContracts")]
    public class Identity<T> : IIdentity<T>, IEquatable<Identity<T>>
    {
        /// <summary>
        /// Serialized under the name "Id"; protected so that subclasses compare it directly.
        /// </summary>
        [DataMember(Name = "Id")]
        protected readonly T IdField;

        /// <summary>
        /// Lets subclasses be built without an id, leaving IdField at default(T).
        /// </summary>
        protected Identity()
        {
            
        }

        public Identity(T id)
        {
            IdField = id;
        }

        public T Id
        {
            get { return this.IdField; }
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an Identity<T> becomes null through as, giving false.
            return this.Equals(obj as Identity<T>);
        }

        public override int GetHashCode()
        {
            return this.IdField.GetHashCode();
        }

        /// <summary>
        /// Virtual so that subclasses can tighten equality; IdentityWithInterval overrides it to
        /// compare the interval as well.
        /// </summary>
        public virtual bool Equals(Identity<T> other)
        {
            if ((object)other == null)
            {
                return false;
            }

            return this.IdField.Equals(other.IdField);
        }

        /// <summary>
        /// A null Identity throws ArgumentNullException instead of converting to default(T).
        /// </summary>
        public static implicit operator T(Identity<T> id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return id.IdField;
        }

        public override string ToString()
        {
            return this.IdField.ToString();
        }

        /// <summary>
        /// Any other IIdentity&lt;T&gt; implementation is treated as unequal.
        /// </summary>
        public virtual bool Equals(IIdentity<T> other)
        {
            return this.Equals(other as Identity<T>);
        }
    }
}
