/*
 * Fills every slot of an array from a function of its index. For example, i => i * i fills four
 * slots with 0, 1, 4, 9.
 */
#region Usings

using System;

#endregion

namespace LorneLix.Extensions
{
    public static class ArrayExtensions
    {
        #region Methods

        public static void Initialize<T>(this T[] array, Func<int, T> value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value(i);
            }
        }

        #endregion
    }
}
