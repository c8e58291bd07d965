/*
 * Provides a generic base for class-based enumerations in which each member is a public static
 * field of the derived type TEnum. GetAll reflects over those fields once, caching members that
 * are not marked ExplicitAccessOnly and recording the first field marked
 * DefaultEnumerationValueOnDeserialsation as the fallback. The parse methods and GetRealObject all
 * depend on that cache. Equality, hashing and ordering use only Value, through comparers given at
 * construction. GetRealObject makes a deserialized instance resolve to the matching cached member,
 * or to that default when no member matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using LorneLix.TypeConverters;

namespace LorneLix.Enumerations
{
    [DataContract(Name = "Enumeration", Namespace = "lornelix.DataContracts")]
    public abstract class Enumeration<TEnum, TValue> :
        IEnumeration<TValue>,
        IEquatable<Enumeration<TEnum, TValue>>,
        IComparable,
        IComparable<Enumeration<TEnum, TValue>>,
        IObjectReference
                    where TEnum : Enumeration<TEnum, TValue>
    {
        /// <summary>
        /// Used for CompareTo and the relational operators; defaults to
        /// Comparer&lt;TValue&gt;.Default when a constructor omits it.
        /// </summary>
        private readonly IComparer<TValue> _valueComparer;
        private readonly IEqualityComparer<TValue> _valueEqualityComparer;
        /// <summary>
        /// Used by the display-name parse overloads that take no comparer of their own; defaults to
        /// ordinal string equality.
        /// </summary>
        private readonly IEqualityComparer<string> _displayNameEqualityComparer;

        /// <summary>
        /// Only the value is a data member, so a deserialized instance has no display name or
        /// comparers until GetRealObject swaps it for the cached member.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly TValue _value;

        private readonly string _displayName;
        /// <summary>
        /// Read outside the lock by GetAll, and set only after the cache is filled, so a thread
        /// that sees true also sees the complete list.
        /// </summary>
        private static volatile bool _memberCacheInitialised;
        private static volatile TEnum _default;
        /// <summary>
        /// Static fields of a generic type exist once per closed type, so each TEnum gets its own
        /// cache, default and flag.
        /// </summary>
        private static readonly List<TEnum> _memberCache;
        private readonly int _hashCode;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static Enumeration()
        {
            _memberCacheInitialised = false;
            var defaultItem = default(TEnum);
            _default = defaultItem;
            _memberCache = new List<TEnum>();
            // Registers EnumerationTypeConverter for TEnum with TypeDescriptor, so component-model
            // conversions of TEnum go through that converter without an attribute on the derived
            // class.
            TypeDescriptor.AddAttributes(typeof (TEnum), new TypeConverterAttribute(typeof (EnumerationTypeConverter<TEnum, TValue>)));
        }


        private Enumeration()
        {
        }

        protected Enumeration(TValue value, string displayName)
            : this(value, displayName, EqualityComparer<TValue>.Default, Comparer<TValue>.Default, EqualityComparer<string>.Default)
        {
        }

        protected Enumeration(TValue value, string displayName, IEqualityComparer<TValue> valueEqualityComparer)
            : this(value, displayName, valueEqualityComparer, Comparer<TValue>.Default, EqualityComparer<string>.Default)
        {
        }

        protected Enumeration(TValue value, string displayName, IEqualityComparer<TValue> valueEqualityComparer, IComparer<TValue> valueComparer)
            : this(value, displayName, valueEqualityComparer, valueComparer, EqualityComparer<string>.Default)
        {
        }

        /// <summary>
        /// All three comparers are required; the hash is taken from the value equality comparer so
        /// that it agrees with Equals, which uses the same comparer.
        /// </summary>
        protected Enumeration(TValue value, string displayName, IEqualityComparer<TValue> valueEqualityComparer, IComparer<TValue> valueComparer, IEqualityComparer<string> displayNameEqualityComparer)
        {
            if (valueEqualityComparer == null)
            {
                throw new ArgumentNullException("valueEqualityComparer");
            }

            if (valueComparer == null)
            {
                throw new ArgumentNullException("valueComparer");
            }

            if (displayNameEqualityComparer == null)
            {
                throw new ArgumentNullException("displayNameEqualityComparer");
            }

            _value = value;
            _displayName = displayName;
            _valueEqualityComparer = valueEqualityComparer;
            _valueComparer = valueComparer;
            _displayNameEqualityComparer = displayNameEqualityComparer;
            _hashCode = _valueEqualityComparer.GetHashCode(_value);
        }

        public TValue Value { get { return _value; } }

        public string DisplayName { get { return _displayName; } }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public static IEnumerable<TEnum> GetAll()
        {
            // Double-checked locking: the first test skips the lock once the cache is built, and
            // the second stops a thread that waited on the lock from filling the list again.
            if (!_memberCacheInitialised)
            {
                lock (_memberCache)
                {
                    if (!_memberCacheInitialised)
                    {
                        var type = typeof(TEnum);
                        foreach (var info in GetEnumFields())
                        {
                            // Causes static constructor for the enum in question to be invoked.
                            var uninitialized = (TEnum)FormatterServices.GetUninitializedObject(type);
                            
                            var obj = info.GetValue(uninitialized) as TEnum;
                            if (obj != null)
                            {                                
                                // ExplicitAccessOnly members stay out of the cache and so cannot
                                // be found by parsing, yet they can still become the
                                // deserialization default below.
                                if (!info.GetCustomAttributes(typeof(ExplicitAccessOnlyAttribute), false).Any())
                                {
                                    _memberCache.Add(obj);
                                }

                                if (info.GetCustomAttributes(typeof(DefaultEnumerationValueOnDeserialsationAttribute), false).Any())
                                {
                                    // Stores obj only while _default is still null, so when
                                    // several fields carry the attribute the first one in
                                    // reflection order wins.
                                    Interlocked.CompareExchange(ref _default, obj, default(TEnum));
                                }
                            }
                        }

                        _memberCacheInitialised = true;
                    }
                }
            }

            // Returns the cache list itself rather than a copy.
            return _memberCache;
        }

        private static IEnumerable<FieldInfo> GetEnumFields()
        {
            // Only public static fields declared directly on TEnum count; inherited fields are not
            // members.
            return typeof(TEnum).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            // Members must have the exact same runtime type; a member of a different derived type
            // never equals this one, even if the values match.
            if (!GetType().Equals(obj.GetType()))
            {
                return false;
            }

            var other = obj as Enumeration<TEnum, TValue>;

            return Equals(other);
        }

        public bool Equals(Enumeration<TEnum, TValue> other)
        {
            if (other == null)
            {
                return false;
            }

            // Uses this instance's comparer, not the other one's; display names are ignored.
            return _valueEqualityComparer.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TEnum ParseFromValue(TValue value)
        {
            // Each candidate is tested with its own value equality comparer, so a member built
            // with a custom comparer matches under that comparer.
            return Parse(value, "value", item => item._valueEqualityComparer.Equals(item.Value, value));
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static bool TryParseFromValue(TValue value, out TEnum result)
        {
            return TryParse((item) => item._valueEqualityComparer.Equals(item.Value, value), out result);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TEnum ParseFromDisplayName(string displayName)
        {
            return Parse(displayName, "display name", item => item._displayNameEqualityComparer.Equals(item.DisplayName, displayName));
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TEnum ParseFromDisplayName(string displayName, IEqualityComparer<string> displayNameComparer)
        {
            // The caller's comparer replaces each member's stored display-name comparer for this
            // lookup only, for example to match names ignoring case.
            return Parse(displayName, "display name", item => displayNameComparer.Equals(item.DisplayName, displayName));
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static bool TryParseFromDisplayName(string displayName, out TEnum result)
        {
            return TryParse((item) => item._displayNameEqualityComparer.Equals(item.DisplayName, displayName), out result);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static bool TryParseFromDisplayName(string displayName, IEqualityComparer<string> displayNameComparer, out TEnum result)
        {
            return TryParse((item) => displayNameComparer.Equals(item.DisplayName, displayName), out result);
        }

        protected static TEnum Parse<TParsedType>(TParsedType value, string description, Func<TEnum, bool> predicate)
        {
            TEnum result;

            // Any predicate miss, including an empty cache, becomes an ArgumentOutOfRangeException
            // rather than a null result.
            if (!TryParse(predicate, out result))
            {
                throw BuildOutOfRangeException(value, description);
            }

            return result;
        }

        static Exception BuildOutOfRangeException<TParsedType>(TParsedType value, string description)
        {
            // Uses the invariant culture; for example, value 5 gives a message starting "'5' is
            // not a valid value in" followed by the type name.
            return new ArgumentOutOfRangeException(String.Format(CultureInfo.InvariantCulture, "'{0}' is not a valid {1} in {2}", value, description, typeof(TEnum)));
        }

        protected static bool TryParse(Func<TEnum, bool> predicate, out TEnum result)
        {
            // Walks the cache in field declaration order and returns the first match; a null
            // result means no member satisfied the predicate.
            result = GetAll().FirstOrDefault(predicate);

            if (result == null)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static bool operator ==(Enumeration<TEnum, TValue> left, Enumeration<TEnum, TValue> right)
        {
            // Two null operands are equal; if only the left one is null the result is false, and
            // otherwise Equals(object) decides, including the runtime type check.
            if (left.IsNull() && right.IsNull())
            {
                return true;
            }

            if (left.IsNull())
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Enumeration<TEnum, TValue> left, Enumeration<TEnum, TValue> right)
        {
            return !(left == right);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public int CompareTo(Enumeration<TEnum, TValue> other)
        {
            // A null other sorts below this member, returning 1; otherwise the stored value
            // comparer decides.
            if (other.IsNull())
            {
                return 1;
            }

            return _valueComparer.Compare(Value, other.Value);
        }

        /// <summary>
        /// Unlike CompareTo(Enumeration), this overload throws InvalidOperationException when the
        /// argument's runtime type differs, instead of comparing the values.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(ReferenceEquals(this, obj))
            {
                return 0;
            }

            if(obj == null)
            {
                return 1;
            }

            if(!(GetType().Equals(obj.GetType())))
            {
                throw new InvalidOperationException("Cannot compare to object of type " + obj.GetType().Name);
            }

            return CompareTo(obj as Enumeration<TEnum, TValue>);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static bool operator >(Enumeration<TEnum, TValue> left, Enumeration<TEnum, TValue> right)
        {
            // With a null left operand this is always false, matching operator < which treats null
            // as smaller than any non-null member.
            if (left.IsNull() && right.IsNull())
            {
                return false;
            }

            if (left.IsNull())
            {
                return false;
            }

            return left.CompareTo(right) > 0;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static bool operator <(Enumeration<TEnum, TValue> left, Enumeration<TEnum, TValue> right)
        {
            // A null left operand is less than anything except another null: null < member is
            // true, null < null is false.
            if (left.IsNull() && right.IsNull())
            {
                return false;
            }

            if (left.IsNull())
            {
                return true;
            }

            return left.CompareTo(right) < 0;
        }

        /// <summary>
        /// Called by the serializer after it rebuilds this instance; the returned object replaces
        /// it, so deserialized references point at the canonical static member. For example, a
        /// stream holding a value that no cached member has yields the default member if one is
        /// marked, otherwise an ArgumentOutOfRangeException.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            TEnum result;

            // TryParseFromValue runs GetAll first, which fills _default, so the null check below
            // always sees the result of the field scan.
            if (TryParseFromValue(Value, out result))
            {
                return result;
            }
            else
            {
                if (_default == null)
                {
                    throw BuildOutOfRangeException(Value, "Value");
                }
                return _default;
            }
        }
    }
}
