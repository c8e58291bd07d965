/*
 * Walks a specification tree and rebuilds it as text from node keys and connective words, while
 * collecting the leaf specifications in visit order. A stack of open connectives lets each
 * connective compare itself with its immediate parent and add parentheses only when it ranks below
 * that parent. Start and end notifications must arrive in nested pairs so that the stack stays
 * balanced.
 */
using System;
using System.Collections.Generic;

namespace lornelix.Data.Specifications.Visitors
{
    public class SpecificationDeconstructor<T> : SpecificationVisitor<T>
    {
        private readonly string _TermPrefix;
        /// <summary>
        /// Accumulated text; it starts empty, so a deconstructor that has visited nothing reports
        /// an empty expression.
        /// </summary>
        private string _Expression = string.Empty;

        private readonly List<ISpecification<T>> _Terms = new List<ISpecification<T>>();

        public SpecificationDeconstructor()
        {
            _TermPrefix = "term";
        }

        public SpecificationDeconstructor(string termPrefix)
        {
            _TermPrefix = termPrefix;
        }

        protected override void StartLogicalConnectiveVisit(ILogicalConnectiveSpecification connectiveSpecification)
        {
            // Pushed before StartLogicalConnective, which pops it to peek at the parent underneath
            // and then pushes it back.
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
            // Only a trailing space, since NOT precedes its single operand, giving NOT b.
            _Expression += string.Format("{0} ", connectiveSpecification.NaturalLanguageConnective);
        }

        protected override void NonLogicalConnectiveVisit(ISpecification<T> visitable)
        {
            _Terms.Add(visitable);
            _Expression += visitable.Key;
        }

        /// <summary>
        /// Holds the connectives currently open, innermost on top; the entry just below the top is
        /// its parent.
        /// </summary>
        private readonly Stack<ILogicalConnectiveSpecification> operators = new Stack<ILogicalConnectiveSpecification>();

        private void StartLogicalConnective()
        {
            var connectiveSpecification = operators.Pop();

            WrapLogicalConnectiveIfRequired(connectiveSpecification, "(");

            operators.Push(connectiveSpecification);
        }

        private void EndLogicalConnective()
        {
            var connectiveSpecification = operators.Pop();

            WrapLogicalConnectiveIfRequired(connectiveSpecification, ")");

            CleanExpression();
        }

        private void WrapLogicalConnectiveIfRequired(ILogicalConnectiveSpecification current, string wrapping)
        {
            // The outermost connective has no parent, so it is never wrapped.
            if (operators.Count > 0)
            {
                var previous = operators.Peek();
                // An OR directly under an AND ranks lower, so it gets ( on start and ) on end,
                // giving (a OR b) AND c.
                if (previous != null && !current.HasLogicalPrecedence(previous))
                {
                    _Expression += wrapping;
                }
            }
        }

        private void CleanExpression()
        {
            // Trimming waits until the outermost connective closes, which leaves the inner spacing
            // intact.
            if (operators.Count == 0)
            {
                _Expression = _Expression.Trim();
            }
        }

        public string Expression
        {
            get { return _Expression.Trim(); }
        }

        public IEnumerable<ISpecification<T>> LeafSpecifications
        {
            get { return _Terms; }
        }
    }
}
