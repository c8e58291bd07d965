/*
 * Names the -1, 0 and 1 comparison results; the This/Other aliases equal the X/Y constants.
 */
namespace LorneLix.Comparers
{
    public static class ComparerConstants
    {
        public const int XAndYAreSame = 0;
        public const int XLessThanY = -1;
        public const int XGreaterThanY = 1;

        public const int ThisAndOtherAreSame = XAndYAreSame;
        public const int ThisLessThanOther = XLessThanY;
        public const int ThisGreaterThanOther = XGreaterThanY;
    }
}
