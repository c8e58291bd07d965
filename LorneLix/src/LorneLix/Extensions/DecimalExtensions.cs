/*
 * Drops trailing zeros from a decimal, for example turning 2.500M into 2.5M, by dividing by a
 * high-scale one.
 */
using System;

namespace LorneLix.Extensions
{
	public static class DecimalExtensions
	{
		//http://stackoverflow.com/questions/4525415/c-sharp-decimal-remove-trailing-zeros
		public static Decimal RemoveTrailingZeros(this Decimal value)
		{			
			return value / 1.0000000000000000000000000000M;
		}
	}
}
