/*
 * An optional value whose default instance equals Empty, because HasValue stays false.
 */
using System;

namespace LorneLix
{
    public struct Maybe<T>
    {
        public static readonly Maybe<T> Empty = new Maybe<T>();

        /// <summary>
        /// A null value becomes Empty, so a present Maybe never holds null.
        /// </summary>
        public static implicit operator Maybe<T>(T value)
        {
            if (value == null)
                return Maybe<T>.Empty;


            return new Maybe<T>(value);
        }

        /// <summary>
        /// Reads through Value, so it throws on an empty Maybe.
        /// </summary>
        public static explicit operator T(Maybe<T> value)
        {
            return value.Value;
        }

        /// <summary>
        /// Lets the non-generic Maybe.Empty be returned from any method typed Maybe&lt;T&gt;.
        /// </summary>
        public static implicit operator Maybe<T>(Maybe a)
        {
            return Maybe<T>.Empty;
        }

        private readonly T _value;

        internal Maybe(T value)
        {
            HasValue = true;
            _value = value;
        }

        public bool HasValue { get; }

        public T Value
        {
            get
            {
                if (!HasValue)
                    throw new InvalidOperationException("Maybe does not have a value");

                return _value;
            }
        }
    }
}
