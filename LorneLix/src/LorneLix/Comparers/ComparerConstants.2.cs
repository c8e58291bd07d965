/*
 * Named comparison results, zero for equal and -1 or 1 for order, in both Compare(x, y) and
 * CompareTo styles; general comparers may return any sign, not only these values.
 */
namespace lornelix.Comparers
{
    using System.Diagnostics.CodeAnalysis;

    public static class ComparerConstants
    {
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "YAre")]
        public const int XAndYAreSame = 0;
        public const int XLessThanY = -1;
        public const int XGreaterThanY = 1;

        public const int ThisAndOtherAreSame = 0;
        public const int ThisLessThanOther = -1;
        public const int ThisGreaterThanOther = 1;
    }
}
