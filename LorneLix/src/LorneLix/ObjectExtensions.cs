/*
 * Obsolete helpers for null tests and casts that report success instead of throwing.
 */
using System;
using System.Runtime.CompilerServices;

namespace LorneLix
{
    public static class ObjectExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("Use language featue \"is null\" instead")]
        public static bool IsNull(this object value) => value == null;

        [Obsolete("Use language featue \"is object\" instead")]
        public static bool IsNotNull(this object value) => value != null;

        /// <summary>
        /// Because of the class constraint it uses as, so a null value or a failed cast gives false
        /// and null.
        /// </summary>
        [Obsolete("Use pattern matching instead")]
        public static bool TryCast<T>(this object value, out T convertedValue)
            where T : class
        {
            convertedValue = value as T;
            return convertedValue != null;
        }

        /// <summary>
        /// Has no class constraint, so it also works for value types. A null value fails the is
        /// test and gives false with default.
        /// </summary>
        [Obsolete("Use pattern matching instead")]
        public static bool TryCastValue<T>(this object value, out T convertedValue)
        {
            if (value is T)
            {
                convertedValue = (T)value;
                return true;
            }
            convertedValue = default;
            return false;
        }
    }
}
