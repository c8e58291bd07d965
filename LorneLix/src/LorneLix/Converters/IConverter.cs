/*
 * Contract for converting one source value to a destination type.
 */
namespace LorneLix.Converters
{
    public interface IConverter<TSource, TDestination>
    {
        TDestination Convert(TSource source);
    }
}
