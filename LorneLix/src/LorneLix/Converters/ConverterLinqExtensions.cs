/*
 * Adds two extension methods that pass each element of a sequence through an IConverter lazily via
 * Select, so no conversion runs until the result is enumerated; they differ only in which argument
 * the call is written on.
 */
using System.Collections.Generic;
using System.Linq;

namespace LorneLix.Converters
{
    public static class ConverterLinqExtensions
    {
        public static IEnumerable<TDestination> Convert<TSource, TDestination>(this IConverter<TSource, TDestination> converter, IEnumerable<TSource> source)
        {
            return source.Select(s => converter.Convert(s));
        }

        public static IEnumerable<TDestination> Convert<TSource, TDestination>(this IEnumerable<TSource> source, IConverter<TSource, TDestination> converter)
        {
            return source.Select(s => converter.Convert(s));
        }
    }
}
