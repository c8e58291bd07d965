/*
 * Optional value: HasValue tells whether Value holds anything; T is covariant.
 */
namespace LorneLix
{
    public interface IMaybe<out T>
    {
        bool HasValue { get; }
        T Value { get; }
    }
}
