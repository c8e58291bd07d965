/*
 * Supplies interchangeable nullable-decimal comparison operators that can be serialized as data
 * contracts and turned into LINQ expressions. Each concrete operator derives from
 * DecimalComparisonOperator and implements IDecimalComparisonOperator. It exposes a two-parameter
 * comparison lambda, a GetExpression helper that builds a comparison from two given operand
 * expressions, and a short symbol in Description. The base class makes operators equal by runtime
 * type, lists the concrete operator types to the serializer through the KnownType method, and
 * holds shared static operator instances.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using LorneLix.Extensions;

namespace LorneLix.Data.Specifications
{
    [KnownType("GetKnownTypesForSerialization")]
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class DecimalComparisonOperator
    {
        /// <summary>
        /// Operators carry no state, so two instances are equal exactly when they have the same
        /// runtime type, e.g. two separately created DecimalGreaterThanOperator objects;
        /// GetHashCode hashes the type to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == this.GetType();
        }

        public override int GetHashCode()
        {
            return this.GetType().GetHashCode();
        }

        /// <summary>
        /// This is required for serialization of all types which do not subclass any other DataContract types.
        /// </summary>
        /// <returns>An IEnumerable of types in the current assembly which are concrete and implement IDecimalComparisonOperator.</returns>
        public static System.Collections.Generic.IEnumerable<Type> GetKnownTypesForSerialization()
        {
            // The KnownType attribute names this method, so the data contract serializer calls it
            // to learn which concrete operator types may stand where the abstract type is
            // declared; it scans the assembly that defines IDecimalComparisonOperator and keeps
            // the non-abstract types that implement it.
            return Assembly.GetAssembly(typeof(IDecimalComparisonOperator)).GetTypes().Where(type => !type.IsAbstract && type.GetInterfaces().Contains(typeof(IDecimalComparisonOperator)));
        }

        public static IDecimalComparisonOperator EqualTo = new DecimalEqualityOperator();
        public static IDecimalComparisonOperator GreaterThan = new DecimalGreaterThanOperator();
        public static IDecimalComparisonOperator LessThan = new DecimalLessThanOperator();
        public static IDecimalComparisonOperator GreaterThanOrEqual = new DecimalGreaterThanOrEqualOperator();
        public static IDecimalComparisonOperator LessThanOrEqual = new DecimalLessThanOrEqualOperator();
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DecimalEqualityOperator : DecimalComparisonOperator, IDecimalComparisonOperator
    {
        /// <summary>
        /// A new lambda with fresh parameters is built on every read; with nullable equality, null
        /// compared with null gives true and null compared with a value gives false.
        /// </summary>
        public Expression<Func<decimal?, decimal?, bool>> ComparisonExpression
        {
            get
            {
                ParameterExpression p1 = Expression.Parameter(typeof(decimal?), "property");
                ParameterExpression p2 = Expression.Parameter(typeof(decimal?), "comparisonValue");
                return
                    Expression.Lambda<Func<decimal?, decimal?, bool>>(
                        Expression.Equal(p1, p2), p1, p2);
            }
        }

        /// <summary>
        /// Wraps the operands in an invocation of ComparisonExpression, so their types must fit its
        /// two decimal? parameters.
        /// </summary>
        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        public string Description
        {
            get { return "="; }
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DecimalGreaterThanOperator : DecimalComparisonOperator, IDecimalComparisonOperator
    {
        public Expression<Func<decimal?, decimal?, bool>> ComparisonExpression
        {
            get
            {
                ParameterExpression p1 = Expression.Parameter(typeof(decimal?), "property");
                ParameterExpression p2 = Expression.Parameter(typeof(decimal?), "comparisonValue");
                // Comparing nullable decimals this way yields false whenever either side is null.
                return
                    Expression.Lambda<Func<decimal?, decimal?, bool>>(
                        Expression.GreaterThan(p1, p2), p1, p2);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // Builds the comparison directly on the given operands without going through
            // ComparisonExpression, so both must share a type that supports >.
            return Expression.GreaterThan(left, right);
        }

        public string Description
        {
            get { return ">"; }
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class DecimalLessThanOperator : DecimalComparisonOperator, IDecimalComparisonOperator
    {
        public Expression<Func<decimal?, decimal?, bool>> ComparisonExpression
        {
            get
            {
                ParameterExpression p1 = Expression.Parameter(typeof(decimal?), "property");
                ParameterExpression p2 = Expression.Parameter(typeof(decimal?), "comparisonValue");
                return
                    Expression.Lambda<Func<decimal?, decimal?, bool>>(
                        Expression.LessThan(p1, p2), p1, p2);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // As with the greater-than operator, the operands are compared directly and must share
            // a comparable type; with nullable operands, null on either side gives false.
            return Expression.LessThan(left, right);
        }

        public string Description
        {
            get { return "<"; }
        }
    }
}
