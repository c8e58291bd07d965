/*
 * Defines six case-insensitive string tests that a specification can apply between a candidate s
 * and an argument a. Each operator class supplies the test as a two-parameter expression tree, a
 * phrase for display, an Invoke wrapper over that tree and a LIKE pattern format for the argument.
 * The abstract base adds equality by runtime type, so any two instances of the same operator class
 * are equal, and it exposes one shared instance of each class. Positive tests treat two nulls as a
 * match and a single null as a mismatch, and the Not operators negate the whole test.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract class StringComparisonOperator : IEquatable<StringComparisonOperator>
    {
        #region Comparison Operators

        /// <summary>
        /// Shared operator instances; because equality is by type, a separately constructed
        /// operator of the same class equals the one stored here.
        /// </summary>
        public static IStringComparisonOperator EqualTo = new StringEqualityOperator();
        public static IStringComparisonOperator Contains = new StringContainsOperator();
        public static IStringComparisonOperator StartsWith = new StringStartsWithOperator();
        public static IStringComparisonOperator EndsWith = new StringEndsWithOperator();
        public static IStringComparisonOperator NotEqualTo = new StringNotEqualityOperator();
        public static IStringComparisonOperator NotContains = new StringNotContainsOperator();

        #endregion

        #region IEquatable

        /// <summary>
        /// Equality and hash code both derive from GetType alone, so the two stay consistent, and a
        /// subclass of an operator counts as a different operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == this.GetType();
        }

        public bool Equals(StringComparisonOperator other)
        {
            return other != null && other.GetType() == this.GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        #endregion

    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringEqualityOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Worked cases: (null, null) is true, (null, "x") is false, ("ABC", "abc") is
                // true, and ("x", null) is false because Equals with a null argument returns
                // false.
                return
                    (s, a) =>
                    (s == null && a == null) ||
                    (s != null && s.Equals(a, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that equals"; }
        }

        /// <summary>
        /// Wraps the lambda in an invocation node applied to the given operands instead of inlining
        /// its body; StringSpecification inlines the body itself.
        /// </summary>
        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        /// <summary>
        /// No wildcards: the argument alone is the whole pattern.
        /// </summary>
        public string SqlLikeFormat
        {
            get { return @"{0}"; }
        }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringContainsOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // An empty argument matches any non-null candidate, since IndexOf with an empty
                // string returns 0.
                return
                    (s, a) =>
                    (s == null && a == null) ||
                    (s != null && a != null && s.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        public string Description
        {
            get { return "that contains"; }
        }



        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        /// <summary>
        /// Wraps the argument in wildcards on both sides, e.g. "ab" becomes "%ab%".
        /// </summary>
        public string SqlLikeFormat { get { return @"%{0}%"; } }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringNotContainsOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Exact negation of Contains, so (null, "x") and ("x", null) are both true while
                // (null, null) is false.
                return
                    (s, a) =>
                    !((s == null && a == null) ||
                    (s != null && a != null && s.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        public string Description
        {
            get { return "that does not contain"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        /// <summary>
        /// Same pattern as Contains; the format itself holds no negation.
        /// </summary>
        public string SqlLikeFormat { get { return @"%{0}%"; } }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringStartsWithOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // As with Contains, an empty argument matches any non-null candidate.
                return
                    (s, a) =>
                    (s == null && a == null) ||
                    (s != null && a != null && s.StartsWith(a, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that starts with"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        /// <summary>
        /// Wildcard only after the argument: "ab" becomes "ab%".
        /// </summary>
        public string SqlLikeFormat { get { return @"{0}%"; } }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringEndsWithOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                return
                    (s, a) =>
                    (s == null && a == null) ||
                    (s != null && a != null && s.EndsWith(a, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string Description
        {
            get { return "that ends with"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        /// <summary>
        /// Wildcard only before the argument: "ab" becomes "%ab".
        /// </summary>
        public string SqlLikeFormat { get { return @"%{0}"; } }
    }

    [DataContract(Namespace = "LorneLix.DataContracts")]
    public class StringNotEqualityOperator : StringComparisonOperator, IStringComparisonOperator
    {
        public Expression<Func<string, string, bool>> ComparisonExpression
        {
            get
            {
                // Negation of EqualTo: (null, "x") gives true, (null, null) gives false and
                // ("ABC", "abc") gives false.
                return
                    (s, a) =>
                    !((s == null && a == null) ||
                    (s != null && s.Equals(a, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public string Description
        {
            get { return "that does not equal"; }
        }

        public Expression GetExpression(Expression left, Expression right)
        {
            return Expression.Invoke(ComparisonExpression, left, right);
        }

        public string SqlLikeFormat { get { return @"{0}"; } }
    }
}
