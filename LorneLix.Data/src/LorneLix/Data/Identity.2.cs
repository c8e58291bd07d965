using System.Runtime.Serialization;

namespace lornelix.Data
{
    /// <summary>
    /// Class for supporting Identity values
    /// </summary>
    /// <typeparam name="T">Identity value type</typeparam>
    [DataContract(Name = "Identity", Namespace = "lornelix.DataContracts")]
    public class Identity<T> : IIdentity<T>, System.IEquatable<Identity<T>>
    {
        /// <summary>
        /// Written and read under the contract name "Id", so renaming the field leaves the
        /// serialized form unchanged.
        /// </summary>
        [DataMember(Name = "Id")]
        protected readonly T IdField;

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected Identity()
        {
        }

        /// <summary>
        /// Create an identity for the dbValue
        /// </summary>
        /// <param name="id">the unique identity</param>
        public Identity(T id)
        {
            IdField = id;
        }

        /// <summary>
        /// Id/IIdentity needed for entities that have identities, may still be Identity types, e.g. Interval
        /// </summary>
        public T Id { get { return IdField; } }

         /// <summary>
        /// Returns true if object is an Identity with an identical dbValue
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if the argument is an Identity for the same Id as this instance.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as Identity<T>);
        }

        /// <summary>
        /// Returns hash code of the wrapped dbValue
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the same value Equals compares, so equal identities share a hash; a null Id
            // cannot be hashed here.
            return IdField.GetHashCode();
        }

        /// <summary>
        /// Returns true if Identity dbValue is identical
        /// </summary>
        /// <param name="other">Identity to compare to</param>
        /// <returns>True if the argument is an Identity for the same Id as this instance.</returns>
        public virtual bool Equals(Identity<T> other)
        {
            // Null gives false. Only the Id values are compared, so a derived instance with the
            // same Id counts as equal unless it overrides this method.
            return (!ReferenceEquals(other, null)) && IdField.Equals(other.IdField);
        }

        /// <summary>
        /// Returns the wrapped dbValue of identity
        /// </summary>
        /// <param name="id">identity   to extract dbValue from</param>
        /// <returns>identity dbValue</returns>
        public static implicit operator T(Identity<T> id)
        {
            // The argument must not be null, because the field is read directly.
            return id.IdField;
        }

        /// <summary>
        /// Returns String representation of wrapped identity
        /// </summary>
        /// <returns>String representation of wrapped identity</returns>
        public override string ToString()
        {
            return IdField.ToString();
        }

        /// <summary>
        /// Any IIdentity that is not an Identity&lt;T&gt; becomes null through the cast and so
        /// compares unequal.
        /// </summary>
        public virtual bool Equals(IIdentity<T> other) {
            return Equals(other as Identity<T>);
        }


    }
}
