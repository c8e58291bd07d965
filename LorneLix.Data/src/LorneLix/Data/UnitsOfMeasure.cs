/*
 * Defines the known units of measure as an Enumeration of int values with display names, plus an
 * attribute that tags a member with one of them. The attribute takes the Values enum because
 * attribute arguments must be constants, then resolves it through ParseFromValue.
 * GetUnitsOfMeasure reads the attribute from the member a lambda selects and falls back to
 * NotApplicable when there is none.
 */
using System;
using System.Linq;
using LorneLix.Enumerations;

namespace LorneLix.Data
{
    public class UnitsOfMeasure : Enumeration<UnitsOfMeasure, int>
    {
        /// <summary>
        /// NotApplicable has an empty display name and is also the fallback when a member carries
        /// no attribute.
        /// </summary>
        public static readonly UnitsOfMeasure NotApplicable = new UnitsOfMeasure(Values.NotApplicable, string.Empty);
        public static readonly UnitsOfMeasure DollarPerMWHour = new UnitsOfMeasure(Values.DollarPerMWHour, "$/MW·h");
        public static readonly UnitsOfMeasure Dollar = new UnitsOfMeasure(Values.Dollar, "$");
        public static readonly UnitsOfMeasure Megawatt = new UnitsOfMeasure(Values.Megawatt, "MW");
        public static readonly UnitsOfMeasure MegawattHour = new UnitsOfMeasure(Values.MegawattHour, "MW·h");
        public static readonly UnitsOfMeasure MarginalValue = new UnitsOfMeasure(Values.MarginalValue, "MV");
        public static readonly UnitsOfMeasure Minutes = new UnitsOfMeasure(Values.Minutes, "min");
        public static readonly UnitsOfMeasure Hour = new UnitsOfMeasure(Values.Hour, "h");
        /// <summary>
        /// The CO2 names are built with CharHelper.Subscript when the type initializes, not written
        /// as literals.
        /// </summary>
        public static readonly UnitsOfMeasure Co2Equivalent = new UnitsOfMeasure(Values.Co2Equivalent, String.Format("CO{0}e", CharHelper.Subscript('2')));
        public static readonly UnitsOfMeasure Co2EquivalentPerHour = new UnitsOfMeasure(Values.Co2EquivalentPerHour, String.Format("CO{0}e/h", CharHelper.Subscript('2')));
        public static readonly UnitsOfMeasure MegawattPerMinute = new UnitsOfMeasure(Values.MegawattPerMinute, "MW/min");
        public static readonly UnitsOfMeasure Percentage = new UnitsOfMeasure(Values.Percentage, "%");

        protected UnitsOfMeasure(Values value, String displayName)
            : base((int)value, displayName)
        {
        }

        /// <summary>
        /// Each static instance above takes its int from the matching member here, so each number
        /// must stay distinct for the instances to be told apart by value.
        /// </summary>
        public enum Values
        {
            NotApplicable = 0,
            DollarPerMWHour = 1,
            Dollar = 2,
            Megawatt = 3,
            MegawattHour = 4,
            MarginalValue = 5,
            Minutes = 6,
            Hour = 7,
            Co2Equivalent = 8,
            Co2EquivalentPerHour = 9,
            MegawattPerMinute = 10,
            Percentage = 11
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class UnitsOfMeasureAttribute : Attribute
    {
        public UnitsOfMeasureAttribute(UnitsOfMeasure.Values unitsOfMeasureValue)
        {                        
            // The enum is cast to int, and the attribute keeps the UnitsOfMeasure that
            // ParseFromValue returns rather than the enum value.
            this.UnitsOfMeasure = UnitsOfMeasure.ParseFromValue((int)unitsOfMeasureValue);
        }

        public UnitsOfMeasure UnitsOfMeasure { get; private set; }

        public static UnitsOfMeasure GetUnitsOfMeasure<T>(System.Linq.Expressions.Expression<Func<T>> lambda)
        {
            if(lambda == null) throw new ArgumentNullException("lambda");

            // Expression<Func<T>> derives from LambdaExpression, so the cast succeeds for any
            // non-null lambda.
            return GetUnitsOfMeasure(lambda as System.Linq.Expressions.LambdaExpression);
        }

        public static UnitsOfMeasure GetUnitsOfMeasure<T, TOut>(System.Linq.Expressions.Expression<Func<T, TOut>> lambda)
        {
            if(lambda == null) throw new ArgumentNullException("lambda");

            return GetUnitsOfMeasure(lambda as System.Linq.Expressions.LambdaExpression);
        }

        public static UnitsOfMeasure GetUnitsOfMeasure(System.Linq.Expressions.LambdaExpression lambda)
        {
            if(lambda == null) throw new ArgumentNullException("lambda");

            var uomAttribute = PropertyHelper.GetAttribute<UnitsOfMeasureAttribute>(lambda);
            if(uomAttribute == null) return UnitsOfMeasure.NotApplicable;
            else return uomAttribute.UnitsOfMeasure;
        }
    }
}
