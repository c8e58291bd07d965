/*
 * Wraps an IIterator in endless lazy sequences that step from a seed. The seed itself is never
 * yielded, so the first item is already one step away. The loops never end on their own, so
 * callers must bound the result, for example with TakeWhile.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LorneLix
{
    public static class IIteratorExtensions
    {
        public static IEnumerable<T> PreviousAsEnumerable<TIIterator, T>(this TIIterator itterator, T seed)
            where TIIterator : IIterator<T>
        {
            var current = itterator.GetPrevious(seed);
            while (true)
            {
                yield return current;
                current = itterator.GetPrevious(current);
            }
        }


        public static IEnumerable<T> NextAsEnumerable<TIIterator, T>(this TIIterator itterator, T seed)
            where TIIterator : IIterator<T>
        {
            var current = itterator.GetNext(seed);
            while (true)
            {
                yield return current;
                current = itterator.GetNext(current);
            }
        }
    }
}
