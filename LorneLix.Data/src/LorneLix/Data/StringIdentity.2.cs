using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using lornelix.Caching;
using lornelix.Extensions;

namespace lornelix.Data
{
	/// <summary>
	/// A generic class for identifying a named id of type <see cref="string"/> 
	/// </summary>
	[DataContract(Name = "StringIdentity", Namespace = "lornelix.DataContracts")]
	public abstract class StringIdentity : IIdentity<string>, IEquatable<StringIdentity>, IAliased
	{
		/// <summary>
		/// Only the id is a data member; name, aliases and hash code are not serialized under this
		/// contract.
		/// </summary>
		[DataMember(Name = "Id")]
		protected readonly string idField;

		/// <summary>
		/// The hash is computed once in the constructor; a data-contract deserialization skips that
		/// constructor, so it stays zero for such an instance.
		/// </summary>
		protected readonly int hashCodeField;

		/// <summary>
		/// Initializes a new instance of the <see cref="StringIdentity"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		public StringIdentity(string id, string name)
			: this(id, name, Enumerable.Empty<string>())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringIdentity"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		/// <param name="aliases">The aliases.</param>
		public StringIdentity(string id, string name, IEnumerable<string> aliases)
		{	
			// Id and name are interned through the shared string cache so repeated identities
			// share one string.
			idField = StringCache.GetReference(id);
			Name = StringCache.GetReference(name);
			// A null id throws here, so every identity needs an id; aliases must also be non-null.
			hashCodeField = idField.GetHashCode();

			// Aliases are copied, so later changes to the caller's sequence are not seen.
			Aliases = aliases.ToList();
		}

		/// <summary>
		/// Gets the id.
		/// </summary>
		/// <value>The id.</value>
		public string Id
		{
			get { return idField; }
		}

		/// <summary>
		/// Returns whether the <paramref name="other"/> is equal to the current
		/// <see cref="IIdentity{TId}"/>.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// True if the specified object is equal to the current object; 
		/// otherwise false.
		/// </returns>
		public virtual bool Equals(IIdentity<string> other)
		{
			if (this == other)
			{
				return true;
			}

			if (other == null)
			{
				return false;
			}

			// Identities that are not StringIdentity are never equal, even with the same id.
			return Equals(other as StringIdentity);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return hashCodeField != 0 ? hashCodeField : (idField == null ? 0 : idField.GetHashCode());
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="System.Object"/>.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			if (obj == null)
			{
				return false;
			}

			return Equals(obj as StringIdentity);
		}

		/// <summary>
		/// Returns whether the <paramref name="other"/> is equal to the current
		/// <see cref="StringIdentity"/>.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// True if the specified object is equal to the current object; 
		/// otherwise false.
		/// </returns>
		public virtual bool Equals(StringIdentity other)
		{
			if (this == other)
			{
				return true;
			}

			if (other == null)
			{
				return false;
			}

			// Equality uses only the id, ordinal-insensitive culture rules aside, and ignores name
			// and aliases.
			return String.Equals(idField, other.idField, StringComparison.InvariantCulture);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return idField;
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="StringIdentity"/> to <see cref="System.String"/>.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns>
		/// The result of the conversion.
		/// </returns>
		public static implicit operator string(StringIdentity id)
		{
			// Converting a null identity throws rather than giving a null string.
			return id.idField;
		}

		#region IIdentityWithDisplayName Members

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string Name { get; private set; }

		#endregion

		/// <summary>
		/// Gets the aliases.
		/// </summary>
		/// <value>The aliases.</value>
		public IList<string> Aliases { get; private set; }
	}
}
