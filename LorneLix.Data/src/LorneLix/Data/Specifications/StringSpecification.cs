/*
 * Tests string candidates against one stored value using a string comparison operator.
 * BuildPredicate takes the operator's two-parameter expression and turns it into a one-parameter
 * predicate: the nested ParameterReplacer puts a fresh parameter in place of the candidate and a
 * constant in place of the stored value. Equality requires the same runtime type, an ordinal match
 * of the stored values and operators that compare equal.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringSpecification : Specification<string>, IEquatable<StringSpecification>
    {
        [DataMember]
        public readonly string ComparisonValue;

        [DataMember]
        public readonly IComparisonOperator<string> ComparisonOperator;

        /// <summary>
        /// The private constructor runs first to pass the key to the base, then both fields are
        /// set; the public constructor accepts only the string-specific operator interface.
        /// </summary>
        public StringSpecification(string comparisonValue, IStringComparisonOperator comparisonOperator, string key) : this(key)
        {
            ComparisonOperator = comparisonOperator;
            ComparisonValue = comparisonValue;
        }

        StringSpecification(string key) : base(key)
        { }

        /// <summary>
        /// The operator expression body is inlined, with its parameters replaced by the candidate
        /// and the comparison value, so the resulting tree holds translatable nodes.
        /// </summary>
        protected override Expression<Func<string, bool>> BuildPredicate()
        {
            var comparisonExpression = this.ComparisonOperator.ComparisonExpression;
            var candidate = Expression.Parameter(typeof(string), "s");
            // Two passes. With EqualTo and value "abc", the first turns parameter s into the new
            // parameter and the second turns a into the constant, giving s => (s == null && "abc"
            // == null) || (s != null && s.Equals("abc", OrdinalIgnoreCase)).
            var body = new ParameterReplacer(comparisonExpression.Parameters[0], candidate).Visit(comparisonExpression.Body);
            body = new ParameterReplacer(comparisonExpression.Parameters[1], Expression.Constant(this.ComparisonValue, typeof(string))).Visit(body);
            return Expression.Lambda<Func<string, bool>>(body, candidate);
        }

        /// <summary>
        /// Swaps one parameter, matched by reference, for any expression, and lets the base visitor
        /// handle every other node.
        /// </summary>
        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;
            private readonly Expression replacement;

            public ParameterReplacer(ParameterExpression parameter, Expression replacement)
            {
                this.parameter = parameter;
                this.replacement = replacement;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == parameter ? replacement : base.VisitParameter(node);
            }
        }

        #region IEquatable<StringSpecification>
        public bool Equals(StringSpecification other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            // Values compare with ordinal, case-sensitive equality, so "ABC" and "abc" give
            // unequal specifications even under the case-insensitive operators.
            return string.Equals(ComparisonValue, other.ComparisonValue) && ComparisonOperator.Equals(other.ComparisonOperator);
        }

        public override bool Equals(ISpecification<string> other)
        {
            return Equals(other as StringSpecification);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((StringSpecification)obj);
        }

        public override int GetHashCode()
        {
            // A null value contributes 0 to the combined hash.
            return HashCodeHelper.CombineHashCodes(this.GetType().GetHashCode(), ComparisonValue == null ? 0 : ComparisonValue.GetHashCode(), ComparisonOperator.GetHashCode());
        }
        #endregion

    }
}
