namespace lornelix.Settings
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A high level implementation of a tag that supports well known formatting, escaping, and parsing.
    /// </summary>
    public class SettingTag : ISettingTag, System.IEquatable<ISettingTag>, System.IEquatable<SettingTag>
    {
        /// <summary>
        /// The character that delimits tags.
        /// </summary>
        public const char TagDelimiter = ',';

        /// <summary>
        /// The character that escapes values.
        /// </summary>
        public const char EscapeCharacter = '\\';

        /// <summary>
        /// Stores the raw tag string value.
        /// </summary>
        private readonly string _value;

        /// <summary>
        /// Stores the cached hashcode.
        /// </summary>
        private readonly int _hashCode;

        /// <summary>
        /// Transfoms a flat string of tags into a sequence of indivudal tags.
        /// </summary>
        /// <param name="tagString">A string of comma separated values.</param>
        /// <returns>Indivudal tags</returns>
        public static IEnumerable<ISettingTag> CollectionFromString(string tagString)
        {
            // A null string yields no tags. Because this is an iterator, the check runs only when
            // the sequence is first enumerated.
            if (tagString == null)
            {
                yield break;
            }

            var tagBuffer = new StringBuilder();

            var escaped = false;
            foreach (var character in tagString)
            {
                // A backslash is never stored itself. It makes the next character literal, so "\\"
                // becomes one backslash and "\," becomes a comma inside the tag.
                if (character == EscapeCharacter && !escaped)
                {
                    escaped = true;
                    continue;
                }

                // An unescaped comma ends the current tag. For example, "a\,b,,c" yields "a,b" and
                // "c".
                if (character == TagDelimiter && !escaped)
                {
                    var tag = new SettingTag(tagBuffer.ToString());
                    tagBuffer.Clear();

                    // Empty segments from leading, trailing or doubled commas are dropped rather
                    // than returned as empty tags.
                    if (tag.Value.Length > 0)
                    {
                        yield return tag;
                    }

                    continue;
                }

                tagBuffer.Append(character);
                // An escape covers only the single character after it.
                escaped = false;
            }

            // The last segment has no comma after it, so it is emitted here. A lone backslash at
            // the very end is discarded.
            if (tagBuffer.Length > 0)
            {
                yield return new SettingTag(tagBuffer.ToString());
            }
        }

        /// <summary>
        /// Transforms a sequence for tags into a flat string.
        /// </summary>
        /// <param name="tags">Tags</param>
        /// <returns>A string of comma separated values</returns>
        public static string CollectionToString(IEnumerable<ISettingTag> tags)
        {
            if (tags == null)
            {
                return string.Empty;
            }

            var delimiter = TagDelimiter.ToString(CultureInfo.InvariantCulture);
            var escape = EscapeCharacter.ToString(CultureInfo.InvariantCulture);

            // Backslashes must be doubled before commas are escaped. In the other order, the
            // backslash added before each comma would be doubled too. For example, "a,b\" becomes
            // "a\,b\\", which CollectionFromString reads back as "a,b\".
            var tagStringEnumeration = tags
                .Select(t => t.Value)
                .Select(t => t.Replace(escape, string.Format("{0}{1}", EscapeCharacter, EscapeCharacter)))
                .Select(t => t.Replace(delimiter, string.Format("{0}{1}", EscapeCharacter, delimiter)));

            return string.Join(delimiter, tagStringEnumeration);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="value">
        /// The tag value, use <see cref="EscapeCharacter"/> to escape <see cref="TagDelimiter"/>.
        /// This value is respected by case-insensitive comparison.
        /// </param>
        public SettingTag(string value)
        {
            // The value is stored as given. Escapes are only interpreted by CollectionFromString.
            _value = value;
            // Hashing the upper-cased form makes the hash, like Equals, ignore letter case, so
            // "Foo" and "FOO" share a bucket.
            _hashCode = HashCodeHelper.ComputeHashCode(_value == null ? null : _value.ToUpperInvariant());
        }

        /// <summary>
        /// Gets the raw string value.
        /// </summary>
        public string Value { get { return _value; } }

        /// <summary>
        /// Implicitly converts a string to <see cref="SettingTag"/>.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <seealso cref="Parse"/>
        public static implicit operator SettingTag(string value)
        {
            // Lets a string literal be used wherever a SettingTag is expected. The whole string
            // becomes one tag, even if it contains commas.
            return Parse(value);
        }

        /// <summary>
        /// Converts a raw string value into a <see cref="SettingTag"/>.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted raw value</returns>
        public static SettingTag Parse(string value)
        {
            return new SettingTag(value);
        }

        /// <summary>
        /// Determines if the specified tag is equal to the current tag.
        /// </summary>
        /// <param name="other">The <see cref="SettingTag"/> to compare w/ current object</param>
        /// <returns>True if specified object is equal to the current object</returns>
        public bool Equals(SettingTag other)
        {
            // Routes through the interface overload so every typed comparison uses the same
            // case-insensitive rule.
            return Equals((ISettingTag)other);
        }

        /// <summary>
        /// Determines if the specified tag is equal to the current tag.
        /// </summary>
        /// <param name="other">The <see cref="ISettingTag"/> to compare w/ current object</param>
        /// <returns>True if specified object is equal to the current object</returns>
        public bool Equals(ISettingTag other)
        {
            // Equal if they are the same instance
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Not equal if other tag is null
            if (other == null)
            {
                return false;
            }

            // Use string attributes for comparison
            if (!_value.Equals(other.Value, System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare w/ current object</param>
        /// <returns>True if specified object is equal to the current object</returns>
        public override bool Equals(object obj)
        {
            // If obj is null or types do not match and cannot be converted, not the same
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((SettingTag)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular tag.
        /// </summary>
        /// <returns>A hash code for the tag</returns>
        public override int GetHashCode()
        {
            return _hashCode;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">Left operator</param>
        /// <param name="right">Right operator</param>
        /// <returns>Relational result of both operands</returns>
        public static bool operator ==(SettingTag left, SettingTag right)
        {
            // If both are null, or both are the same instance, return true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            // Return true if the fields match:
            return left.Equals(right);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">Left operator</param>
        /// <param name="right">Right operator</param>
        /// <returns>Relational result of both operands</returns>
        public static bool operator !=(SettingTag left, SettingTag right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns a string that represents the tag.
        /// </summary>
        /// <returns>A string that represents the tag</returns>
        public override string ToString()
        {
            return _value;
        }
    }
}
