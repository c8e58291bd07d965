/*
 * Lets the compiler infer a Range's item type from its start and end.
 */
namespace LorneLix.Collections
{
    public static partial class Range
    {
        public static Range<TRangeItem> Create<TRangeItem>(TRangeItem start, TRangeItem end)
        {
            return new Range<TRangeItem>(start, end);
        }
    }
}
