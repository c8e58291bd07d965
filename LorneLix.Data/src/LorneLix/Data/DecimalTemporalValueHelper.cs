namespace lornelix.Data
{
	public static class DecimalTemporalValueHelper
	{
		/// <summary>
		/// Deltas the specified previous value.
		/// </summary>
		/// <param name="previousValue">The previous value.</param>
		/// <param name="currentValue">The current value.</param>
		/// <returns></returns>
		public static decimal Delta(TemporalValue<decimal> previousValue, TemporalValue<decimal> currentValue)
		{
			// An empty value counts as zero, so a first reading of 5 gives a delta of 5.
			var previousAsValue = previousValue.IsEmpty() ? decimal.Zero : previousValue.Value;
			var currentAsValue = currentValue.IsEmpty() ? decimal.Zero : currentValue.Value;
		
			return currentAsValue - previousAsValue;
		}

		
		/// <summary>
		/// Deltas the percentage.
		/// </summary>
		/// <param name="previousValue">The previous value.</param>
		/// <param name="currentValue">The current value.</param>
		/// <returns></returns>
		public static decimal DeltaPercentage(TemporalValue<decimal> previousValue, TemporalValue<decimal> currentValue)
		{
			// Returns a fraction, not a percentage; previous 4, current 5 gives 0.25.
			var delta = Delta(previousValue, currentValue);
			var previousAsValue = previousValue.IsEmpty() ? decimal.Zero : previousValue.Value;
		
			if (delta == decimal.Zero)
			{
				return decimal.Zero;
			}
			
			if (previousAsValue == decimal.Zero)
			{
				// A rise from zero has no ratio, so it is reported as 1 (100%); a drop to zero
				// from 4 gives -1.
				return decimal.One;
			}
			
			return delta / previousAsValue;
		}
	}
}
