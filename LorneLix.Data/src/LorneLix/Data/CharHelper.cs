using System;

namespace LorneLix.Data
{
    public static class CharHelper
    {
        /// <summary>
        /// The Unicode subscript form of a digit, e.g. '2' gives '₂'.
        /// </summary>
        public static char Subscript(char digit)
        {
            if (digit < '0' || digit > '9')
            {
                throw new ArgumentOutOfRangeException(nameof(digit), digit, "Only the digits 0-9 have a subscript form here.");
            }

            return (char)('\u2080' + (digit - '0'));
        }
    }
}
