/*
 * Builds lazy sequences that yield one to four given values in argument order, replaying the same
 * values on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
 
namespace LorneLix.Core.Enumerable
{
    public static class EnumerableEx
    {
        public static IEnumerable<T> One<T>(T first) { yield return first; }
        public static IEnumerable<T> Two<T>(T first, T second) { yield return first; yield return second; }
        public static IEnumerable<T> Three<T>(T first, T second, T third) { yield return first; yield return second; yield return third; }
        public static IEnumerable<T> Four<T>(T first, T second, T third, T fourth) { yield return first; yield return second; yield return third; yield return fourth; }
    }
}
