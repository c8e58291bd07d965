/*
 * Provides a base for class-based enumerations keyed by a comparable value, where the members are
 * the public static fields that a derived type declares. Lookups by value or display name go
 * through TryParse, which scans GetAll's reflection results with a predicate. Parse wraps that
 * scan and throws when nothing matches. GetAll keeps no cache, so every lookup reflects over the
 * fields again. Equality, hashing and ordering depend only on Value, never on DisplayName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace LorneLix.Enumerations
{
    [Obsolete("Use Enumeration<TEnum, TValue> instead.")]
    public abstract class Enumeration<TValue> : IComparable
                                    where TValue : IComparable
    {
        private readonly TValue _value;
        private readonly string _displayName;
        /// <summary>
        /// Computed once from the value at construction, so two members with equal values hash
        /// alike, matching Equals.
        /// </summary>
        private readonly int _hashCode;

        private Enumeration()
        {
        }

        /// <summary>
        /// The display name plays no part in equality or ordering; two members with the same value
        /// compare equal even if their names differ.
        /// </summary>
        protected Enumeration(TValue value, string displayName)
        {
            _value = value;
            _displayName = displayName;
            _hashCode = _value.GetHashCode();
        }

        public TValue Value { get { return _value; } }

        public string DisplayName { get { return _displayName; } }

        public override string ToString()
        {
            return DisplayName;
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static IEnumerable<TEnum> GetAll<TEnum>()
                                     where TEnum : Enumeration<TValue>
        {
            // Only fields declared directly on TEnum are scanned, and the lookups never see fields
            // marked ExplicitAccessOnly. Fields whose value is not a TEnum, or is null, are
            // dropped by the as-cast and the null filter.
            return from f in typeof(TEnum).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public)
                   where (!f.GetCustomAttributes(typeof(ExplicitAccessOnlyAttribute), false).Any())
                   // Causes static constructor for the enum in question to be invoked.
                   let obj = f.GetValue(FormatterServices.GetUninitializedObject(typeof(TEnum))) as TEnum
                   where obj != null
                   select obj;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as Enumeration<TValue>;

            if (other.IsNull())
            {
                return false;
            }

            // A matching value is not enough: the runtime types must also be identical, so members
            // of two different derived enumerations with equal values are never equal.
            if(!(GetType().Equals(obj.GetType())))
            {
                return false;
            }

            return _value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TEnum ParseFromValue<TEnum>(TValue value)
                                      where TEnum : Enumeration<TValue>
        {
            // Matching uses TValue.Equals, so the first member in field order whose value equals
            // the argument is returned.
            return Parse<TEnum, TValue>(value, "value", item => item.Value.Equals(value));
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static bool TryParseFromValue<TEnum>(TValue value, out TEnum result) where TEnum : Enumeration<TValue>
        {
            return TryParse((item) => item.Value.Equals(value), out result);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static TEnum ParseFromDisplayName<TEnum>(string displayName)
                                          where TEnum : Enumeration<TValue>
        {
            return Parse<TEnum, string>(displayName, "display name", item => item.DisplayName == displayName);
        }

        [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
        public static bool TryParseFromDisplayName<TEnum>(string displayName, out TEnum result)
                                          where TEnum : Enumeration<TValue>
        {
            return TryParse((item) => item.DisplayName == displayName, out result);
        }

        protected static TEnum Parse<TEnum, TParsedType>(TParsedType value, string description, Func<TEnum, bool> predicate)
            where TEnum : Enumeration<TValue>
        {
            TEnum result;
            if (!TryParse(predicate, out result))
            {
                // Formatted with the invariant culture; for example, parsing value 7 on a type
                // with no such member throws with the message "'7' is not a valid value in"
                // followed by the type name.
                throw new ArgumentOutOfRangeException(String.Format(CultureInfo.InvariantCulture, "'{0}' is not a valid {1} in {2}", value, description, typeof(TEnum)));
            }

            return result;
        }

        protected static bool TryParse<TEnum>(Func<TEnum, bool> predicate, out TEnum result)
                                where TEnum : Enumeration<TValue>
        {
            // FirstOrDefault returns null when nothing matches, and that null is what turns the
            // result into false.
            result = GetAll<TEnum>().FirstOrDefault(predicate);

            if (result == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any argument that is not an Enumeration&lt;TValue&gt;, including null, sorts before this
        /// member (result 1); otherwise ordering follows TValue.CompareTo of the two values.
        /// </summary>
        public int CompareTo(object other)
        {
            var otherValue = other as Enumeration<TValue>;

            if (otherValue == null)
            {
                return 1;
            }

            return Value.CompareTo(otherValue.Value);
        }

        public static bool operator ==(Enumeration<TValue> left, Enumeration<TValue> right)
        {
            // Two null operands count as equal. If only the left one is null the result is false;
            // otherwise the instance Equals decides, so a null right operand goes through Equals.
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

        public static bool operator !=(Enumeration<TValue> left, Enumeration<TValue> right)
        {
            return !(left == right);
        }
    }
}
