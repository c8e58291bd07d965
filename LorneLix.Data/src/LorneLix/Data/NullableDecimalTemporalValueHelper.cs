using System;

namespace lornelix.Data
{
	public class NullableDecimalTemporalValueHelper
	{
		/// <summary>
		/// Deltas the specified previous value.
		/// </summary>
		/// <param name="previousValue">The previous value.</param>
		/// <param name="currentValue">The current value.</param>
		/// <returns></returns>
		public static decimal Delta(TemporalValue<Nullable<decimal>> previousValue, TemporalValue<Nullable<decimal>> currentValue)
		{
			// Both an empty value and a null value count as zero.
			var previousAsValue = previousValue.IsEmpty() ? decimal.Zero : previousValue.Value ?? decimal.Zero;
			var currentAsValue = currentValue.IsEmpty() ? decimal.Zero : currentValue.Value ?? decimal.Zero;
		
			return currentAsValue - previousAsValue;
		}

		
		/// <summary>
		/// Deltas the percentage.
		/// </summary>
		/// <param name="previousValue">The previous value.</param>
		/// <param name="currentValue">The current value.</param>
		/// <returns></returns>
		public static decimal DeltaPercentage(TemporalValue<Nullable<decimal>> previousValue, TemporalValue<Nullable<decimal>> currentValue)
		{
			var delta = Delta(previousValue, currentValue);
			var previousAsValue = previousValue.IsEmpty() ? decimal.Zero : previousValue.Value ?? decimal.Zero;
		
			// No change, including null to null, gives zero before any division.
			if (delta == decimal.Zero)
			{
				return decimal.Zero;
			}
			
			if (previousAsValue == decimal.Zero)
			{
				// Growth from empty, null or zero is reported as 1, avoiding division by zero.
				return decimal.One;
			}
			
			return delta / previousAsValue;
		}
	}
}
