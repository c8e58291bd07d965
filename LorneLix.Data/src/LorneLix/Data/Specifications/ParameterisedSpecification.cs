/*
 * Holds a comparison value and an operator for a specification, with string and decimal variants
 * that narrow which operators may be passed. The decimal property variant turns these, plus a
 * property name, into a predicate. That predicate reads the named property from the entity,
 * converts it to decimal?, and lets the operator compare it against the value held as a constant.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class ParameterisedSpecification<T, TProperty> : Specification<T>
    {
        public ParameterisedSpecification(TProperty comparisonValue, IComparisonOperator<TProperty> comparisonOperator, string key)
            : this(key)
        {
            ComparisonValue = comparisonValue;
            ComparisonOperator = comparisonOperator;
        }

        private ParameterisedSpecification(string key)
            : base(key)
        {
        }

        [DataMember(IsRequired = true)]
        public IComparisonOperator<TProperty> ComparisonOperator { get; private set; }

        [DataMember(IsRequired = true)]
        public TProperty ComparisonValue { get; private set; }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class ParameterisedStringSpecification<T> : ParameterisedSpecification<T, string>
    {
        /// <summary>
        /// Accepting only IStringComparisonOperator limits callers to the string operators, while
        /// the base still stores the operator as IComparisonOperator&lt;string&gt;.
        /// </summary>
        public ParameterisedStringSpecification(string comparisonValue, IStringComparisonOperator comparisonOperator, string key)
            : base(comparisonValue, comparisonOperator, key)
        {
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class ParameterisedDecimalSpecification<T> : ParameterisedSpecification<T, decimal?>
    {
        public ParameterisedDecimalSpecification(decimal? comparisonValue, IDecimalComparisonOperator comparisonOperator, string key)
            : base(comparisonValue, comparisonOperator, key)
        {
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class ParameterisedDecimalPropertySpecification<T> : ParameterisedDecimalSpecification<T>
    {
        public ParameterisedDecimalPropertySpecification(decimal? comparisonValue, IDecimalComparisonOperator comparisonOperator, string key, string propertyName)
            : base(comparisonValue, comparisonOperator, key)
        {
            PropertyName = propertyName;
        }

        [Conditional("DEBUG")]
        private void AssertValidProperty(string propertyName)
        {
            var propertyInfo = typeof(T).GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        }

        /// <summary>
        /// Private, but marked as a data member, so the name is serialised along with the value and
        /// the operator.
        /// </summary>
        [DataMember]
        private string PropertyName { get; set; }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            var parameter = Expression.Parameter(typeof(T), "entity");
            // Typing the constant as decimal? gives it the same type as the converted property,
            // which the operator's binary node needs.
            var constant = Expression.Constant(ComparisonValue, typeof(decimal?));

            // Expression.Property throws when T has no property of this name; the Convert lets an
            // int or decimal property take part, e.g. Price 12 against 10 with >= gives true.
            var property = Expression.Convert(Expression.Property(parameter, PropertyName), typeof(decimal?));

            return Expression.Lambda<Func<T, bool>>(ComparisonOperator.GetExpression(property, constant), parameter);
        }
    }
}
