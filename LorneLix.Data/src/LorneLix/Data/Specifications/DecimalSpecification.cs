/*
 * Defines >= and <= operators on nullable decimals. Each gives a ready lambda, a node built over
 * caller-supplied operands, and a short symbol for display. Both use lifted comparison, so a null
 * on either side makes the result false rather than null.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DecimalGreaterThanOrEqualOperator: DecimalComparisonOperator,IDecimalComparisonOperator
    {
        public Expression<Func<decimal?, decimal?, bool>> ComparisonExpression
        {
            get
            {
                var firstParameter = Expression.Parameter(typeof (decimal?), "property");
                var secondParameter = Expression.Parameter(typeof (decimal?), "comparisonValue");
                // With decimal? operands and no liftToNull, the node returns bool: 5 >= 3 is true,
                // and 5 >= null is false.
                return Expression.Lambda<Func<decimal?, decimal?, bool>>(Expression.GreaterThanOrEqual(firstParameter, secondParameter), firstParameter, secondParameter);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // Left and right must have matching types or the factory throws; a property converted
            // to decimal? against a decimal? constant meets that.
            return System.Linq.Expressions.Expression.GreaterThanOrEqual(left, right);
        }


        public string Description
        {
            get { return ">="; }
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DecimalLessThanOrEqualOperator : DecimalComparisonOperator, IDecimalComparisonOperator
    {
        public Expression<Func<decimal?, decimal?, bool>> ComparisonExpression
        {
            get
            {
                var firstParameter = System.Linq.Expressions.Expression.Parameter(typeof (decimal?), "property");
                var secondParameter = System.Linq.Expressions.Expression.Parameter(typeof (decimal?), "comparisonValue");
                return System.Linq.Expressions.Expression.Lambda<Func<decimal?, decimal?, bool>>(System.Linq.Expressions.Expression.LessThanOrEqual(firstParameter, secondParameter), firstParameter, secondParameter);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // The same lifted rule applies here: null on either side gives false, so 4 <= null is
            // false.
            return System.Linq.Expressions.Expression.LessThanOrEqual(left, right);
        }

        public string Description
        {
            get { return "<="; }
        }
    }
}
