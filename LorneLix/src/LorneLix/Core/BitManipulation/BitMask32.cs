/*
 * Holds a single-bit int mask chosen by position and tests, sets or clears that bit in a byte,
 * ushort or int passed by reference, writing changes back to the caller's variable.
 */
using System;
namespace LorneLix.Core.BitManipulation
{
    public struct BitMask32
    {
        public Int32 _mask;

        public BitMask32(byte position)
        {
            // Positions 0 to 31 are accepted; 31 gives the sign bit.
            if (position > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(position), position, "position must be less than 31");
            }

            this._mask = GetMask(position);
        }

        public static Int32 GetMask(int position) => 1 << position;

        /// <summary>
        /// For byte and ushort, a mask above their width tests as unset and Set and UnSet have no
        /// effect, since the casts drop the high bits.
        /// </summary>
        public Boolean IsSet(ref byte data) => (data & _mask) != 0;
        public void Set(ref byte data) => data = (byte)(data | _mask);
        public void UnSet(ref byte data) => data = (byte)(data & ~_mask);

        public Boolean IsSet(ref ushort data) => (data & _mask) != 0;
        public void Set(ref ushort data) => data = (ushort)(data | _mask);
        public void UnSet(ref ushort data) => data = (ushort)(data & ~_mask);

        public Boolean IsSet(ref Int32 data) => (data & _mask) != 0;
        public void Set(ref Int32 data) => data = (data | _mask);
        public void UnSet(ref Int32 data) => data = (data & ~_mask);
    }
}
