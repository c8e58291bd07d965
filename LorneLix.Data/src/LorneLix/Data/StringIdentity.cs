/*
 * Base for identities keyed by a string id, carrying a name and a list of aliases. Equality,
 * hashing, ToString and the implicit string conversion all use the id alone; the name and aliases
 * never affect them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LorneLix.Caching;

namespace LorneLix.Data
{
    [DataContract(Name = "StringIdentity", Namespace = "lornelix.DataContracts")]
    public abstract class StringIdentity : IIdentity<string>, IEquatable<StringIdentity>, IAliased, IComparable<StringIdentity>
    {
        /// <summary>
        /// Only the id is a data member, so Name and Aliases are not carried by data-contract
        /// serialization.
        /// </summary>
        [DataMember(Name = "Id")]
        protected readonly string idField;
        protected readonly int hashCodeField;

        public StringIdentity(string id, string name)
            : this(id, name, Enumerable.Empty<string>())
        {
            if(id == null) throw new ArgumentNullException("id");
            if(name == null) throw new ArgumentNullException("name");
        }

        public StringIdentity(string id, string name, IEnumerable<string> aliases)
        {
            if(id == null) throw new ArgumentNullException("id");
            if(name == null) throw new ArgumentNullException("name");
            if(aliases == null) throw new ArgumentNullException("aliases");

            // The id and name are stored as whatever StringCache.GetReference returns for them,
            // and the hash code is taken from that stored id.
            this.idField = StringCache.GetReference(id);
            this.Name = StringCache.GetReference(name);
            this.hashCodeField = this.idField.GetHashCode();
            // ToList copies the aliases, so later changes to the caller's sequence don't show
            // here.
            this.Aliases = aliases.ToList();
        }

        public string Id
        {
            get { return this.idField; }
        }

        public string Name
        {
            get; private set;
        }

        public IList<string> Aliases
        {
            get; private set;
        }

        public virtual bool Equals(IIdentity<string> other)
        {
            if(Object.ReferenceEquals(this, other)) return true;

            // If parameter is null return false.
            if(Object.ReferenceEquals(other, null)) return false;

            // An IIdentity<string> that is not a StringIdentity becomes null here, so it is never
            // equal.
            return this.Equals(other as StringIdentity);
        }

        public override int GetHashCode()
        {
            return this.idField == null ? 0 : this.idField.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if(Object.ReferenceEquals(this, obj))
                return true;

            if(Object.ReferenceEquals(obj, null))
                return false;

            // No runtime type check is made, so two different subclasses with the same id compare
            // equal.
            return Equals(obj as StringIdentity);
        }

        public virtual bool Equals(StringIdentity other)
        {
            if(Object.ReferenceEquals(this, other)) return true;

            // If parameter is null return false.
            if(Object.ReferenceEquals(other, null)) return false;

            // returns result equivalent to String.Compare(...) == 0
            return String.Equals(this.idField, other.idField, StringComparison.InvariantCulture);
        }

        public override string ToString()
        {
            return this.idField;
        }

        #region IComparable<StringIdentity> Members

        public int CompareTo(StringIdentity other)
        {
            // A non-null identity sorts before null; otherwise String.Compare orders the ids by
            // the current culture.
            if(other == null) return -1;
            return String.Compare(Id, other.Id);
        }

        #endregion

        public static implicit operator string(StringIdentity id)
        {
            // A null identity throws rather than converting to a null string.
            if(id == null) throw new ArgumentNullException("id");
            return id.idField;
        }
    }
}
