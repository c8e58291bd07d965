/*
 * Computes the change between two temporal values, both as an absolute difference and as a
 * fraction of the earlier value, with one class for decimal and one for nullable decimal. Both
 * count an Empty value as zero, and the nullable version also counts a null value as zero.
 */
using System;

namespace LorneLix.Data
{
    public static class DecimalTemporalValueHelper
    {
        public static decimal Delta(TemporalValue<decimal> previousValue, TemporalValue<decimal> currentValue)
        {
            if(previousValue == null) throw new ArgumentNullException("previousValue");
            if(currentValue == null) throw new ArgumentNullException("currentValue");
            var previous = previousValue.IsEmpty() ? Decimal.Zero : previousValue.Value;
            var current = currentValue.IsEmpty() ? Decimal.Zero : currentValue.Value;

            return current - previous;
        }

        /// <summary>
        /// Returns a fraction, not a percentage: previous 4 and current 5 give a delta of 1 and a
        /// result of 0.25. An unchanged value gives 0, and any change from zero gives 1.
        /// </summary>
        public static decimal DeltaPercentage(TemporalValue<decimal> previousValue, TemporalValue<decimal> currentValue)
        {
            if(previousValue == null) throw new ArgumentNullException("previousValue");
            if(currentValue == null) throw new ArgumentNullException("currentValue");
            var delta = Delta(previousValue, currentValue);
            var previous = previousValue.IsEmpty() ? Decimal.Zero : previousValue.Value;

            // Checking delta first makes zero to zero give 0 rather than 1; the zero-previous
            // check after it avoids dividing by zero.
            if(delta == Decimal.Zero) return Decimal.Zero;
            if(previous == Decimal.Zero) return Decimal.One;

            return delta / previous;
        }
    }

    public class NullableDecimalTemporalValueHelper
    {
        public static decimal Delta(TemporalValue<decimal?> previousValue, TemporalValue<decimal?> currentValue)
        {
            if(previousValue == null) throw new ArgumentNullException("previousValue");
            if(currentValue == null) throw new ArgumentNullException("currentValue");
            // An Empty wrapper and a wrapper holding null both count as zero, so null to 5 gives a
            // delta of 5.
            var previous = previousValue.IsEmpty() ? Decimal.Zero : !previousValue.Value.HasValue ? Decimal.Zero : previousValue.Value.Value;
            var current = currentValue.IsEmpty() ? Decimal.Zero : !currentValue.Value.HasValue ? Decimal.Zero : currentValue.Value.Value;

            return current - previous;
        }

        public static decimal DeltaPercentage(TemporalValue<decimal?> previousValue, TemporalValue<decimal?> currentValue)
        {
            if(previousValue == null) throw new ArgumentNullException("previousValue");
            if(currentValue == null) throw new ArgumentNullException("currentValue");
            var delta = Delta(previousValue, currentValue);
            var previous = previousValue.IsEmpty() ? Decimal.Zero : !previousValue.Value.HasValue ? Decimal.Zero : previousValue.Value.Value;

            if(delta == Decimal.Zero) return Decimal.Zero;
            if(previous == Decimal.Zero) return Decimal.One;

            return delta / previous;
        }
    }
}
