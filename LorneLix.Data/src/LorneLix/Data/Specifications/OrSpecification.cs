/*
 * Combines two specifications with short-circuit OR, both as a composed predicate and as a node
 * visitors can walk. When the text is rebuilt, it ranks OR below AND and NOT.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class OrSpecification<T> : Specification<T>, ILogicalConnectiveSpecification
    {
        public OrSpecification(ISpecification<T> left, ISpecification<T> right) : this(left, right, "OR")
        {
        }

        public OrSpecification(ISpecification<T> left, ISpecification<T> right, string key) : this(key)
        {
            Right = right;
            Left = left;
        }

        private OrSpecification(string key) : base(key)
        {
        }

        [DataMember(Order = 1, IsRequired = true)]
        public ISpecification<T> Left { get; private set; }


        [DataMember(Order = 2, IsRequired = true)]
        public ISpecification<T> Right { get; private set; }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return Or(Left.Predicate, Right.Predicate);
        }

        public static Expression<Func<T, bool>> Or(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            if (left == null) throw new ArgumentNullException("left");
            if (right == null) throw new ArgumentNullException("right");

            // ParameterExpression compares by reference, so two lambdas built separately never
            // match even if both name their parameter x; the right lambda is then invoked with the
            // left's parameter, e.g. x => x.A > 1 || Invoke(y => y.B < 2, x).
            if (!left.Parameters.SequenceEqual(right.Parameters))
            {
                var body = Expression.Invoke(right, left.Parameters);
                return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, body), left.Parameters);
            }

            // When both lambdas share the same parameter instances, the right body can be spliced
            // in directly without an Invoke node.
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, right.Body), left.Parameters);
        }

        public bool HasLogicalPrecedence(ILogicalConnectiveSpecification other)
        {
            // Returning false against AND or NOT makes the deconstructor parenthesise this OR when
            // it sits directly inside one, giving text like (a OR b) AND c.
            if (other is NotSpecification<T> || other is AndSpecification<T>)
            {
                return false;
            }

            return true;
        }

        public string NaturalLanguageConnective
        {
            get { return "OR"; }
        }

        public override void Accept(ISpecificationVisitor<T> visitor)
        {
            if (visitor is ISpecificationLeafNodeVisitor<T>)
            {
                // Leaf-node visitors reach the left subtree's leaves before the right subtree's.
                Left.Accept(visitor);
                Right.Accept(visitor);
                return;
            }

            base.Accept(visitor);
        }
    }
}
