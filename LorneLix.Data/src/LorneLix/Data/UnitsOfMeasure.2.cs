/*
 * Defines a closed set of units of measure as an enumeration class. Each static instance pairs a
 * member of the nested Values enum, cast to int as its key, with the short label shown for that
 * unit, and only the protected constructor creates instances.
 */
using lornelix.Enumerations;
using lornelix.Extensions;

namespace lornelix.Data
{
	public class UnitsOfMeasure : Enumeration<UnitsOfMeasure, int>
	{
		/// <summary>
		/// Members take implicit values from 0 upward in declaration order, so Percentage is 11.
		/// Inserting or reordering members changes the int key each instance passes to the base
		/// constructor.
		/// </summary>
		public enum Values
		{
			NotApplicable,
			DollarPerMWHour,
			Dollar,
			Megawatt,
			MegawattHour,
			MarginalValue,
			Minutes,
			Hour,
			Co2Equivalent,
			Co2EquivalentPerHour,
			MegawattPerMinute,
			Percentage,
		}

		public static readonly UnitsOfMeasure NotApplicable = new UnitsOfMeasure(Values.NotApplicable, string.Empty);

		public static readonly UnitsOfMeasure DollarPerMWHour = new UnitsOfMeasure(Values.DollarPerMWHour, "$/MW·h");

		public static readonly UnitsOfMeasure Dollar = new UnitsOfMeasure(Values.Dollar, "$");

		public static readonly UnitsOfMeasure Megawatt = new UnitsOfMeasure(Values.Megawatt, "MW");

		public static readonly UnitsOfMeasure MegawattHour = new UnitsOfMeasure(Values.MegawattHour, "MW·h");

		public static readonly UnitsOfMeasure MarginalValue = new UnitsOfMeasure(Values.MarginalValue, "MV");

		public static readonly UnitsOfMeasure Minutes = new UnitsOfMeasure(Values.Minutes, "min");

		public static readonly UnitsOfMeasure Hour = new UnitsOfMeasure(Values.Hour, "h");

		/// <summary>
		/// The 2 in this label comes from CharHelper.Subscript when the type is initialized, and
		/// the per-hour unit below builds its label the same way.
		/// </summary>
		public static readonly UnitsOfMeasure Co2Equivalent = new UnitsOfMeasure(Values.Co2Equivalent, string.Format("CO{0}e", CharHelper.Subscript('2')));

		public static readonly UnitsOfMeasure Co2EquivalentPerHour = new UnitsOfMeasure(Values.Co2EquivalentPerHour, string.Format("CO{0}e/h", CharHelper.Subscript('2')));

		public static readonly UnitsOfMeasure MegawattPerMinute = new UnitsOfMeasure(Values.MegawattPerMinute, "MW/min");

		public static readonly UnitsOfMeasure Percentage = new UnitsOfMeasure(Values.Percentage, "%");

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitsOfMeasure" /> class.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="displayName">Display name of the.</param>
		protected UnitsOfMeasure(Values value, string displayName)
			: base((int)value, displayName)
		{
			
		}
	}
}
