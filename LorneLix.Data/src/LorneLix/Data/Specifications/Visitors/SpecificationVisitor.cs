/*
 * Base visitor that walks a specification tree depth-first. A connective gets Start, then its
 * kind-specific Before hook, the left operand, a Between hook, the right operand and an After
 * hook, then End; a Not has a single operand and no Between hook. Anything that is not a
 * connective goes to NonLogicalConnectiveVisit. Children are handed this visitor through Accept,
 * so subclasses override only the hooks they need. The default hooks do nothing beyond rejecting
 * null.
 */
using System;

namespace LorneLix.Data.Specifications.Visitors
{
    public class SpecificationVisitor<T> : ISpecificationVisitor<T>
    {
        /// <summary>
        /// Set on every Visit and never cleared here, so subclasses can tell whether a walk has
        /// run.
        /// </summary>
        protected bool hasVisited = false;

        public virtual void Visit(ISpecification<T> visitable)
        {
            hasVisited = true;

            // A connective is recognised by the interface, then narrowed to And, Or or Not in that
            // order.
            var logicalConnectiveSpecification = visitable as ILogicalConnectiveSpecification;

            if (logicalConnectiveSpecification != null)
            {
                StartLogicalConnectiveVisit(logicalConnectiveSpecification);

                var andSpec = logicalConnectiveSpecification as AndSpecification<T>;
                if (andSpec != null)
                {
                    BeforeAndVisitChildren(andSpec);

                    andSpec.Left.Accept(this);

                    BetweenAndVisitChildren(andSpec);

                    andSpec.Right.Accept(this);

                    AfterAndVisitChildren(andSpec);
                }
                else
                {
                    var orSpec = logicalConnectiveSpecification as OrSpecification<T>;
                    if (orSpec != null)
                    {
                        BeforeOrVisitChildren(orSpec);

                        orSpec.Left.Accept(this);

                        BetweenOrVisitChildren(orSpec);

                        orSpec.Right.Accept(this);

                        AfterOrVisitChildren(orSpec);
                    }
                    else
                    {
                        var notSpec = logicalConnectiveSpecification as NotSpecification<T>;
                        if (notSpec != null)
                        {
                            BeforeNotVisitChildren(notSpec);

                            notSpec.BaseSpecification.Accept(this);

                            AfterNotVisitChildren(notSpec);
                        }
                        else
                        {
                            // Any other implementation of ILogicalConnectiveSpecification stops
                            // the walk with an exception, after StartLogicalConnectiveVisit has
                            // already run for it.
                            throw new ApplicationException("Unknown LogicalConnectiveSpecification");
                        }
                    }
                }

                // Runs after the children are done, so subclasses can close whatever Start opened.
                EndLogicalConnectiveVisit(logicalConnectiveSpecification);
            }
            else
            {
                // A null visitable lands here because the cast yields null, and the base hook then
                // throws ArgumentNullException.
                NonLogicalConnectiveVisit(visitable);
            }
        }

        /// <summary>
        /// The default hooks only check for null; an override that does not call base drops that
        /// check.
        /// </summary>
        protected virtual void NonLogicalConnectiveVisit(ISpecification<T> visitable)
        {
            if (visitable == null)
            {
                throw new ArgumentNullException("visitable");
            }
        }

        protected virtual void StartLogicalConnectiveVisit(ILogicalConnectiveSpecification connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void EndLogicalConnectiveVisit(ILogicalConnectiveSpecification connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void BeforeAndVisitChildren(AndSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void BetweenAndVisitChildren(AndSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void AfterAndVisitChildren(AndSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void BeforeOrVisitChildren(OrSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void BetweenOrVisitChildren(OrSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void AfterOrVisitChildren(OrSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void BeforeNotVisitChildren(NotSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }

        protected virtual void AfterNotVisitChildren(NotSpecification<T> connectiveSpecification)
        {
            if (connectiveSpecification == null)
            {
                throw new ArgumentNullException("connectiveSpecification");
            }
        }
    }
}
