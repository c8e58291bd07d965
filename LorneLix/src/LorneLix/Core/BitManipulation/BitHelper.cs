/*
 * Returns the zero-based index of the lowest set bit of a byte or int, or -1 for zero, using a De
 * Bruijn multiply and a table lookup.
 */
namespace LorneLix.Core.BitManipulation
{
    public static class BitHelper
    {
        private static readonly int[] DeBruijn8BitPosition = new int[] { 0, 1, 2, 4, 7, 3, 6, 5 };
        private static readonly int[] DeBruijn32BitPosition = new int[] { 0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8, 31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9 };
        private const byte DeBruijn8BitMultiplier = 0b00010111;
        private const uint DeBruijn32BitMultiplier = 0x077CB531U;
        //http://web.archive.org/web/20131117150658/http://chessprogramming.wikispaces.com/BitScan
        public static int FirstSetBit(byte v)
        {
            if (v == 0)
            {
                return -1;
            }

            // Keeps only the lowest set bit, so 12 becomes 4; the top three bits of the truncated
            // product then index the table.
            v &= (byte)-v;
            return DeBruijn8BitPosition[(byte)(v * DeBruijn8BitMultiplier) >> 5];


        }
        public static int FirstSetBit(int v)
        {
            if (v == 0)
            {
                return -1;
            }

            v &= -v;
            // The unsigned shift takes the top five product bits without sign extension.
            return DeBruijn32BitPosition[(int)((uint)(v * DeBruijn32BitMultiplier) >> 27)];
        }
    }
}
