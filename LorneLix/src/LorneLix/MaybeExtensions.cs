/*
 * Maps a present value through the converter. An empty input skips the converter, and a null
 * result also becomes empty through Maybe.Create.
 */
using System;

namespace LorneLix
{
    public static class MaybeExtensions
    {
        public static Maybe<TNew> ConvertValueTo<T, TNew>(this Maybe<T> maybe, Func<T, TNew> valueConverter)
        {
            if (maybe.HasValue)
            {
                var convertedValue = valueConverter(maybe.Value);
                return Maybe.Create<TNew>(convertedValue);
            }
            return Maybe.CreateEmpty<TNew>();
        }
    }
}
