/*
 * Attaches a UnitsOfMeasure to a member and looks it up again from a lambda. The constructor
 * converts the enum through its integer value. Both generic lookups cast their expression and
 * share one LambdaExpression overload. That overload asks PropertyHelper for the attribute and
 * returns NotApplicable when none comes back.
 */
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;
using lornelix.Enumerations;

namespace lornelix.Data
{
    /// <summary>
    /// Describes the UnitsOfMeasure of a Property/Field.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public class UnitsOfMeasureAttribute : Attribute
    {
        public UnitsOfMeasureAttribute(UnitsOfMeasure.Values unitsOfMeasureValue)
        {
            // The enum is cast to int because ParseFromValue is called with the integer value.
            UnitsOfMeasure = UnitsOfMeasure.ParseFromValue((int)unitsOfMeasureValue);
        }

        /// <summary>
        /// The UnitsOfMeasure associated w/this Property/Field.
        /// </summary>
        public UnitsOfMeasure UnitsOfMeasure { get; private set; }

        public static UnitsOfMeasure GetUnitsOfMeasure<T>(Expression<Func<T>> lambda)
        {
            // The cast sends both generic overloads through the single lookup below.
            return GetUnitsOfMeasure((LambdaExpression)lambda);
        }

        public static UnitsOfMeasure GetUnitsOfMeasure<T, TOut>(Expression<Func<T, TOut>> lambda)
        {
            return GetUnitsOfMeasure((LambdaExpression)lambda);
        }

        public static UnitsOfMeasure GetUnitsOfMeasure(LambdaExpression lambda)
        {
            UnitsOfMeasureAttribute a = PropertyHelper.GetAttribute<UnitsOfMeasureAttribute>(lambda);

            if (a == null)
            {
                return UnitsOfMeasure.NotApplicable;
            }
            else
            {
                return a.UnitsOfMeasure;
            }
        }
    }
}
