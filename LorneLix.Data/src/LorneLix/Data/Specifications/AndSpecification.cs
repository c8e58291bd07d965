/*
 * Combines two specifications into a logical AND whose predicate is the conjunction of both
 * children's predicates, built by ExpressionBuilder.And. Leaf-node visitors are sent into both
 * children; other visitors are handled by the base class. Equality is structural and
 * order-sensitive, so A AND B does not equal B AND A, and the key plays no part in it.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using LorneLix.Expressions;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class AndSpecification<T> : Specification<T> , ILogicalConnectiveSpecification, IEquatable<AndSpecification<T>>
    {
        public AndSpecification(ISpecification<T> left, ISpecification<T> right)
            : this(left, right, "AND")
        { }

        /// <summary>
        /// Both children are required; a null one throws before either property is set.
        /// </summary>
        public AndSpecification(ISpecification<T> left, ISpecification<T> right, string key)
            : this(key)
        {
            if(right == null) throw new ArgumentNullException("right");
            if(left == null) throw new ArgumentNullException("left");

            this.Right = right;
            this.Left = left;
        }

        private AndSpecification(string key)
            : base(key)
        { }

        [DataMember(Order = 1, IsRequired = true)]
        public ISpecification<T> Left { get; private set; }

        [DataMember(Order = 2, IsRequired = true)]
        public ISpecification<T> Right { get; private set; }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return ExpressionBuilder.And(this.Left.Predicate, this.Right.Predicate);
        }

        [Pure]
        public bool HasLogicalPrecedence(ILogicalConnectiveSpecification other)
        {
            // AND gives way only to a NotSpecification of the same T. Against any other
            // connective, including another AND, it reports that it has precedence.
            if(other is NotSpecification<T>) return false;
            return true;
        }

        public string NaturalLanguageConnective
        {
            get { return "AND"; }
        }

        public override void Accept(ISpecificationVisitor<T> visitor)
        {
            // A leaf-node visitor never sees this node itself; it reaches Left's leaves before
            // Right's.
            if(visitor is ISpecificationLeafNodeVisitor<T>)
            {
                Left.Accept(visitor);
                Right.Accept(visitor);
            }
            else
            {
                base.Accept(visitor);
            }
        }

        #region IEquatable Implementation

        public bool Equals(AndSpecification<T> other)
        {
            if(other == null) return false;

            return this.Left.Equals(other.Left)
                && this.Right.Equals(other.Right);
        }

        public override bool Equals(ISpecification<T> other)
        {
            return this.Equals(other as AndSpecification<T>);
        }

        public override bool Equals(object obj)
        {
            if(obj == null || GetType() != obj.GetType()) return false;

            return this.Equals((AndSpecification<T>)obj);
        }

        public override int GetHashCode()
        {
            // Combines the child hashes in order, in step with the order-sensitive Equals.
            return HashCodeHelper.CombineHashCodes(this.Left.GetHashCode(), this.Right.GetHashCode());
        }

        #endregion
    }
}
