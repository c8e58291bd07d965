/*
 * Supplies equality and inequality operators for any type T as expression trees, either as a
 * two-parameter lambda or as a node built over caller-supplied left and right expressions. Both
 * operators call object.Equals(object) on the left operand with the right converted to object, and
 * the inequality operator negates that call. Each class exposes a static shared instance, and the
 * abstract generic class repeats those instances under one name.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class ComparisonOperator<T>
    {
        /// <summary>
        /// Shared instances: each closed type T gets its own pair, created once for that generic
        /// instantiation.
        /// </summary>
        public static EqualityOperator<T> EqualTo = new EqualityOperator<T>();
        public static NotEqualityOperator<T> NotEqualTo = new NotEqualityOperator<T>();
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class EqualityOperator<T> : IComparisonOperator<T>
    {
        public static EqualityOperator<T> EqualTo = new EqualityOperator<T>();

        public Expression<Func<T, T, bool>> ComparisonExpression
        {
            get
            {
                // A fresh lambda is built on every get, so callers that need it repeatedly should
                // keep the result rather than reread the property.
                var firstParameter = Expression.Parameter(typeof(T), "property");
                var secondParameter = Expression.Parameter(typeof(T), "comparisonValue");

                // The right operand is converted to object to match the Equals(object) signature;
                // with T as int, 3 and 3 are boxed and the virtual call reports them equal.
                var equalityCall = Expression.Call(firstParameter,
                                            typeof(object).GetMethod("Equals", new[] { typeof(object) }),
                                            Expression.Convert(secondParameter, typeof(object)));

                return Expression.Lambda<Func<T, T, bool>>(equalityCall, firstParameter, secondParameter);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // Unlike ComparisonExpression, this builds only the call node, so left and right can
            // be any expressions, such as a property access and a constant.
            return Expression.Call(left, typeof(object).GetMethod("Equals", new[] { typeof(object) }), Expression.Convert(right, typeof(object)));
        }

        public string Description
        {
            get { return "that equals"; }
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class NotEqualityOperator<T> : IComparisonOperator<T>
    {
        public static NotEqualityOperator<T> NotEqualTo = new NotEqualityOperator<T>();

        public Expression<Func<T, T, bool>> ComparisonExpression
        {
            get
            {
                var firstParameter = Expression.Parameter(typeof(T), "property");
                var secondParameter = Expression.Parameter(typeof(T), "comparisonValue");

                var equalityCall = Expression.Not(Expression.Call(firstParameter,
                                                typeof(object).GetMethod("Equals", new[] { typeof(object) }),
                                                Expression.Convert(secondParameter, typeof(object))));

                return Expression.Lambda<Func<T, T, bool>>(equalityCall, firstParameter, secondParameter);
            }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Not(Expression.Call(left, typeof(object).GetMethod("Equals", new[] { typeof(object) }), Expression.Convert(right, typeof(object))));
        }

        public string Description
        {
            get { return "that does not equal"; }
        }
    }
}
