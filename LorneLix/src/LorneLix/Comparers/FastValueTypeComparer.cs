/*
 * Orders value types by calling their own CompareTo directly.
 */
namespace LorneLix.Comparers;

using System;
using System.Collections.Generic;

public class FastValueTypeComparer<T> : Comparer<T> where T : struct, IComparable<T>
{
    public override int Compare(T x, T y) => x.CompareTo(y);
}
