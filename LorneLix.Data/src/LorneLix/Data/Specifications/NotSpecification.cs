/*
 * Negates another specification by wrapping its predicate in a logical NOT over the same
 * parameters, and tells the text builder that negation binds tightest.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class NotSpecification<T> : Specification<T>, ILogicalConnectiveSpecification
    {
        public NotSpecification(ISpecification<T> baseSpecification) : this(baseSpecification, "NOT")
        {
        }

        public NotSpecification(ISpecification<T> baseSpecification, string key) : this(key)
        {
            BaseSpecification = baseSpecification;
        }

        private NotSpecification(string key) : base(key)
        {
        }

        [DataMember(Order = 1, IsRequired = true)]
        public ISpecification<T> BaseSpecification { get; private set; }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return Not(BaseSpecification.Predicate);
        }

        public static Expression<Func<T, bool>> Not(Expression<Func<T, bool>> baseCriteria)
        {
            // Reusing baseCriteria.Parameters keeps the body's parameter references bound; for x
            // => x.Age > 18 this gives x => !(x.Age > 18).
            return Expression.Lambda<Func<T, bool>>(Expression.Not(baseCriteria.Body), baseCriteria.Parameters);
        }

        public bool HasLogicalPrecedence(ILogicalConnectiveSpecification other)
        {
            // Always true, so the deconstructor never parenthesises a NOT, whatever its parent is.
            return true;
        }

        public string NaturalLanguageConnective
        {
            get { return "NOT"; }
        }

        public override void Accept(ISpecificationVisitor<T> visitor)
        {
            // A leaf-node visitor skips this node and goes straight to the wrapped specification;
            // any other visitor is handed this node itself.
            if (visitor is ISpecificationLeafNodeVisitor<T>)
            {
                BaseSpecification.Accept(visitor);
                return;
            }

            base.Accept(visitor);
        }
    }
}
