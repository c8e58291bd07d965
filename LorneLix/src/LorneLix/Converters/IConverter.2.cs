/*
 * Generic one-way conversion contract from a TSource value to a TDestination.
 */
namespace lornelix.Converters
{
    public interface IConverter<TSource, TDestination>
    {
        TDestination Convert(TSource source);
    }
}
