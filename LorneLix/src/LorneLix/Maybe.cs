/*
 * Non-generic entry point: Empty converts to any Maybe<T>, and Create turns null into an empty
 * result.
 */
namespace LorneLix
{
    public struct Maybe
    {
        public static readonly Maybe Empty = new Maybe();

        public static Maybe<T> Create<T>(T value)
        {
            if (value == null)
                return Maybe<T>.Empty;


            return new Maybe<T>(value);
        }

        public static Maybe<T> CreateEmpty<T>() => Maybe<T>.Empty;
    }
}
