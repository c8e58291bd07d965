/*
 * Combines two specifications over the same type into one whose predicate holds only where both
 * do, by joining their predicate expressions with a short-circuit AndAlso. Left and Right are kept
 * as required, ordered data members. BuildPredicate merges their Predicate expressions through the
 * static And helper. Accept lets leaf-node visitors walk into both children, while any other
 * visitor is handed to the base class.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace lornelix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class AndSpecification<T> : Specification<T>, ILogicalConnectiveSpecification
    {
        /// <summary>
        /// Uses "AND" as the specification key when no key is given.
        /// </summary>
        public AndSpecification(ISpecification<T> left, ISpecification<T> right)
            : this(left, right, "AND")
        {
        }

        public AndSpecification(ISpecification<T> left, ISpecification<T> right,
                                                 string key) : this(key)
        {
            Right = right;
            Left = left;
        }

        private AndSpecification(string key) : base(key) { }

        [DataMember(Order = 1, IsRequired = true)]
        public ISpecification<T> Left { get; private set; }

        [DataMember(Order = 2, IsRequired = true)]
        public ISpecification<T> Right { get; private set; }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return AndSpecification<T>.And(Left.Predicate, Right.Predicate);
        }

        public static Expression<Func<T, bool>> And(Expression<Func<T, bool>> left,
                                                          Expression<Func<T, bool>> right)
        {
            if (left == null)
                throw new ArgumentNullException("left");

            if (right == null)
                throw new ArgumentNullException("right");

            Expression<Func<T, bool>> retVal;
            // Parameter expressions compare by reference, so equal lists mean both bodies use the
            // same parameter objects and can be joined as they are; otherwise the right lambda is
            // invoked with the left's parameters, e.g. x => x.A > 1 with y => y.B < 2 gives x =>
            // x.A > 1 && Invoke(y => y.B < 2, x).
            if (!(left.Parameters.SequenceEqual(right.Parameters)))
            {
                InvocationExpression invoker = Expression.Invoke(right, left.Parameters);
                retVal =
                    Expression.Lambda<Func<T, bool>>(
                        Expression.AndAlso(left.Body, invoker), left.Parameters);
            }
            else
            {
                retVal =
                    Expression.Lambda<Func<T, bool>>(
                        Expression.AndAlso(left.Body, right.Body), left.Parameters);
            }
            return retVal;
        }

        /// <summary>
        /// Yields only to a NOT connective and claims precedence over every other connective,
        /// including another AND.
        /// </summary>
        public bool HasLogicalPrecedence(ILogicalConnectiveSpecification other)
        {
            if (other is NotSpecification<T>)
                return false;

            return true;
        }

        public string NaturalLanguageConnective
        {
            get { return "AND"; }
        }

        public override void Accept(ISpecificationVisitor<T> visitor)
        {
            // A leaf-node visitor is passed to Left and then Right, in that order, so it reaches
            // the nested specifications rather than this node.
            ISpecificationLeafNodeVisitor<T> leafNodeVisitor = visitor as ISpecificationLeafNodeVisitor<T>;
            if (leafNodeVisitor != null)
            {
                Left.Accept(visitor);
                Right.Accept(visitor);
            }
            else
            {
                base.Accept(visitor);
            }
        }
    }
}
