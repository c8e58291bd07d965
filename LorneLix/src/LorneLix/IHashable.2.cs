/*
 * Requires a GetHashCode member; the type parameter T appears in no member.
 */
namespace lornelix
{
    public interface IHashable<T>
    {
        int GetHashCode();
    }
}
