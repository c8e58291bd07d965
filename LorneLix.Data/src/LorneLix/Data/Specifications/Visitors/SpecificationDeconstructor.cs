/*
 * Walks a specification tree through the base visitor's hooks and builds a text form of it. Each
 * leaf contributes its Key and is recorded in LeafSpecifications in visiting order, and each
 * connective contributes its NaturalLanguageConnective text. A nested connective gets brackets
 * when HasLogicalPrecedence says it does not take precedence over its parent, and a stack of the
 * connectives being visited supplies that parent. Output accumulates in fields that nothing
 * resets, so a second visit appends to the earlier text.
 */
using System;
using System.Collections.Generic;

namespace LorneLix.Data.Specifications.Visitors
{
    /// <summary>
    /// This class deconstructs the predicate into a logical expression form 
    /// with alphanumeric keys representing the individual specifications.
    /// e.g. "a1 AND (a2 OR a3)" 
    /// This is a convenient form to parse for visualisation in a UI or some other context.
    /// </summary>
    public class SpecificationDeconstructor<T> : SpecificationVisitor<T>
    {
        public SpecificationDeconstructor()
        {

        }

        string _Expression = String.Empty;
        readonly List<ISpecification<T>> _Terms = new List<ISpecification<T>>();

        public string Expression { get { return _Expression.Trim(); } }
        public IEnumerable<ISpecification<T>> LeafSpecifications { get { return _Terms; } }

        /// <summary>
        /// Holds the connectives whose visit has started but not ended; the top is the one being
        /// visited and the entry below it is its parent.
        /// </summary>
        readonly Stack<ILogicalConnectiveSpecification> operators = new Stack<ILogicalConnectiveSpecification>();

        protected override void StartLogicalConnectiveVisit(ILogicalConnectiveSpecification connectiveSpecification)
        {
            operators.Push(connectiveSpecification);
            StartLogicalConnective();
        }

        protected override void EndLogicalConnectiveVisit(ILogicalConnectiveSpecification connectiveSpecification)
        {
            EndLogicalConnective();
        }

        protected override void BetweenAndVisitChildren(AndSpecification<T> connectiveSpecification)
        {
            _Expression += string.Format(" {0} ", connectiveSpecification.NaturalLanguageConnective);
        }

        protected override void BetweenOrVisitChildren(OrSpecification<T> connectiveSpecification)
        {
            _Expression += string.Format(" {0} ", connectiveSpecification.NaturalLanguageConnective);
        }

        protected override void BeforeNotVisitChildren(NotSpecification<T> connectiveSpecification)
        {
            _Expression += string.Format("{0} ", connectiveSpecification.NaturalLanguageConnective);
        }

        protected override void NonLogicalConnectiveVisit(ISpecification<T> visitable)
        {
            _Terms.Add(visitable);
            _Expression += visitable.Key;
        }

        void StartLogicalConnective()
        {
            // Popped and pushed back so that Peek inside the wrap check sees the parent rather
            // than the current connective.
            var current = operators.Pop();
            WrapLogicalConnectiveIfRequired(current, "(");
            operators.Push(current);
        }

        void EndLogicalConnective()
        {
            // Not pushed back, because this connective's visit is over. The stack now looks as it
            // did during the opening check, so a closing bracket is added exactly when an opening
            // one was.
            var current = operators.Pop();
            WrapLogicalConnectiveIfRequired(current, ")");
            CleanExpression();
        }

        void WrapLogicalConnectiveIfRequired(ILogicalConnectiveSpecification current, string wrapping)
        {
            if (current == null)
            {
                throw new ArgumentNullException("current");
            }

            if (wrapping == null)
            {
                throw new ArgumentNullException("wrapping");
            }

            // The root connective has no parent and is never bracketed.
            if (operators.Count > 0)
            {
                var parent = operators.Peek();
                if (parent != null && !current.HasLogicalPrecedence(parent))
                {
                    _Expression += wrapping;
                }
            }
        }

        void CleanExpression()
        {
            // The text is trimmed only once the root connective has ended.
            if (operators.Count == 0)
            {
                _Expression = _Expression.Trim();
            }
        }
    }
}
