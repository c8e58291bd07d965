/*
 * Implements case-insensitive string comparison operators and a specification that applies one of
 * them to string candidates. Each operator supplies a lambda over a property value and a
 * comparison value, a display phrase, a LIKE pattern template, and a GetExpression that invokes
 * the lambda over caller nodes. StringSpecification instead splices the chosen operator's lambda
 * body into its own predicate, putting the candidate parameter and the comparison value, as a
 * constant, in place of the lambda's parameters. Operators compare equal by concrete type, so any
 * two instances of one operator class are interchangeable.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using lornelix.Data.Specifications.Visitors;

namespace lornelix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class StringComparisonOperator
    {

        /// <summary>
        /// Equality depends on the concrete type alone, so two separately created
        /// StringContainsOperator objects are equal; GetHashCode uses the type's hash to stay
        /// consistent with that.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return this.GetType().GetHashCode();
        }
        /// <summary>
        /// Shared instances typed as the interface, so callers can pick an operator without naming
        /// its class.
        /// </summary>
        public static IStringComparisonOperator EqualTo = new StringEqualityOperator();
        public static IStringComparisonOperator Contains = new StringContainsOperator();
        public static IStringComparisonOperator StartsWith = new StringStartsWithOperator();
        public static IStringComparisonOperator EndsWith = new StringEndsWithOperator();
        public static IStringComparisonOperator NotEqualTo = new StringNotEqualityOperator();
        public static IStringComparisonOperator NotContains = new StringNotContainsOperator();
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringEqualityOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Two nulls match; otherwise the compare is ordinal and case-insensitive, so "Abc"
                // equals "aBC", but a null property never equals a non-null value.
                return
                    (property, s) =>
                    (property == null && s == null) ||
                    (property != null && property.Equals(s, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that equals"; }
        }

        public string SqlLikeFormat
        {
            // Composite format for building a LIKE pattern; equality inserts the value unchanged.
            get { return "{0}"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            // Wraps the lambda in an Invoke node so that its two parameters are bound to the given
            // left and right expressions.
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringContainsOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Both sides must be non-null unless both are null; an empty s matches any
                // non-null property, since IndexOf returns 0 for it.
                return
                    (property, s) =>
                    (property == null && s == null) ||
                    (property != null && s != null && property.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        public string Description
        {
            get { return "that contains"; }
        }

        public string SqlLikeFormat
        {
            // With the value ab the pattern becomes %ab%, which matches ab anywhere.
            get { return "%{0}%"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringNotContainsOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Exact negation of the contains test: a null property against a non-null value
                // gives true, and two nulls give false.
                return
                    (property, s) =>
                    !((property == null && s == null) ||
                      (property != null && s != null && property.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        public string Description
        {
            get { return "that does not contain"; }
        }

        public string SqlLikeFormat
        {
            get { return "%{0}%"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringStartsWithOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Prefix test under the same null rules; "Hello" tested against "he" gives true.
                return
                    (property, s) =>
                    (property == null && s == null) ||
                    (property != null && s != null && property.StartsWith(s, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that starts with"; }
        }

        public string SqlLikeFormat
        {
            // With the value ab the pattern becomes ab%, anchored at the start.
            get { return "{0}%"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringEndsWithOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Suffix test under the same null rules; "Report.PDF" tested against ".pdf" gives
                // true.
                return
                    (property, s) =>
                    (property == null && s == null) ||
                    (property != null && s != null && property.EndsWith(s, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that ends with"; }
        }

        public string SqlLikeFormat
        {
            // With the value ab the pattern becomes %ab, anchored at the end.
            get { return "%{0}"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringNotEqualityOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Negated equality: null against a non-null value gives true, and two nulls give
                // false.
                return
                    (property, s) =>
                    !((property == null && s == null) ||
                      (property != null && property.Equals(s, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public string Description
        {
            get { return "that does not equal"; }
        }

        public string SqlLikeFormat
        {
            get { return "{0}"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringSpecification : Specification<string>
    {
        [DataMember]
        public readonly string ComparisonValue;

        /// <summary>
        /// Stored as IComparisonOperator&lt;string&gt;, but the constructor accepts only string
        /// operators.
        /// </summary>
        [DataMember]
        public readonly IComparisonOperator<string> ComparisonOperator;

        public StringSpecification(string comparisonValue, IStringComparisonOperator comparisonOperator, string key)
            : this(key)
        {
            ComparisonOperator = comparisonOperator;
            ComparisonValue = comparisonValue;
        }

        private StringSpecification(string key)
            : base(key)
        {
        }

        protected override Expression<Func<string, bool>> BuildPredicate()
        {
            // The operator expression body is inlined, with its parameters replaced by the
            // candidate and the comparison value, so the resulting tree holds translatable nodes.
            var comparisonExpression = ComparisonOperator.ComparisonExpression;
            // The parameter is typed string because the candidates themselves are the strings
            // being compared, not entities that hold them.
            var candidate = Expression.Parameter(typeof(string), "s");
            var body = new ParameterReplacer(comparisonExpression.Parameters[0], candidate).Visit(comparisonExpression.Body);
            // Typing the constant as string keeps a null ComparisonValue valid in the tree; with
            // Contains and "ab" the result is s => (s == null && "ab" == null) || (s != null &&
            // "ab" != null && s.IndexOf("ab", OrdinalIgnoreCase) >= 0).
            body = new ParameterReplacer(comparisonExpression.Parameters[1], Expression.Constant(ComparisonValue, typeof(string))).Visit(body);
            return Expression.Lambda<Func<string, bool>>(body, candidate);
        }

        /// <summary>
        /// Replaces each occurrence of one parameter, matched by reference, with a given
        /// expression; all other nodes are left for the base visitor to handle.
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
                // Reference equality is needed here, since two parameters can share a name yet be
                // distinct.
                return node == parameter ? replacement : base.VisitParameter(node);
            }
        }
    }
}
