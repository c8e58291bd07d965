using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    /// <summary>
    /// Leaf rule that tests a string candidate against a fixed value using one of the string
    /// operators.
    /// </summary>
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringSpecification : Specification<string>, IEquatable<StringSpecification>
    {
        [DataMember]
        public readonly string ComparisonValue;

        [DataMember]
        public readonly IComparisonOperator<string> ComparisonOperator;

        public StringSpecification(string comparisonValue, IStringComparisonOperator comparisonOperator, string key) : this(key)
        {
            ComparisonOperator = comparisonOperator;
            ComparisonValue = comparisonValue;
        }

        StringSpecification(string key) : base(key)
        { }

        /// <summary>
        /// The operator expression is compiled into a delegate and then invoked inside the lambda.
        /// This works in memory, but the resulting tree holds an opaque delegate rather than
        /// translatable nodes.
        /// </summary>
        protected override Expression<Func<string, bool>> BuildPredicate()
        {
            var compiledComparisonExpression = this.ComparisonOperator.ComparisonExpression.Compile();
            return s => compiledComparisonExpression(s, this.ComparisonValue);
        }

        #region IEquatable<StringSpecification>
        public bool Equals(StringSpecification other)
        {
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            // Value comparison here is ordinal and case-sensitive, even though evaluation ignores
            // case, so "A" and "a" give unequal specifications.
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
            // A null comparison value hashes as 0, so the same rules as Equals apply.
            return HashCodeHelper.CombineHashCodes(this.GetType().GetHashCode(), ComparisonValue == null ? 0 : ComparisonValue.GetHashCode(), ComparisonOperator.GetHashCode());
        }
        #endregion

    }
}
