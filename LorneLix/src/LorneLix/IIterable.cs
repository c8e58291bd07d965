/*
 * Value that steps to its own next and previous values and counts the steps to another value.
 */
namespace lornelix
{
    using System.Diagnostics.CodeAnalysis;
    public interface IIterable<T>
    {
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Next")]
        T Next();
        T Previous();
        int ItterationCountTo(T other);
    }
}
