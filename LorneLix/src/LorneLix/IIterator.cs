/*
 * Steps a T forward or backward from outside and counts the values between two of them.
 */
namespace lornelix
{
    public interface IIterator<T>
    {
        T GetNext(T current);
        T GetPrevious(T current);
        int GetCountBetween(T start, T end);
    }
}
