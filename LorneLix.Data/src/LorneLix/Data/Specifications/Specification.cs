/*
 * Base for all specifications: a key plus a predicate expression that a subclass builds on first
 * request and the base then caches. The same predicate filters IQueryable sources as an expression
 * and in-memory sequences as a compiled delegate run through PLINQ. Accept hands the node to a
 * visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Threading;
using LorneLix.Data.Specifications.Visitors;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public abstract partial class Specification<T> : ISpecification<T>
    {
        public Specification(string key)
        {
            Key = key;
        }

        [DataMember(Name = "_Key")]
        public string Key { get; private set; }

        private Expression<Func<T, bool>> _Predicate;

        protected abstract Expression<Func<T, bool>> BuildPredicate();

        /// <summary>
        /// Built on first read and reused on later reads.
        /// </summary>
        public Expression<Func<T, bool>> Predicate { get { if (_Predicate == null) _Predicate = BuildPredicate(); return _Predicate; } }

        private Func<T, bool> _compiledPredicate;
        private Func<T, bool> CompiledPredicate
        {
            get
            {
                if (_compiledPredicate.IsNull())
                {
                    _compiledPredicate = Predicate.Compile();
                }
                return _compiledPredicate;
            }
        }

        public IEnumerable<T> Apply(IEnumerable<T> candidates, CancellationToken cancellationToken)
        {
            // Filtering is deferred and parallel, so result order is not guaranteed; cancelling
            // the token makes enumeration throw OperationCanceledException.
            return candidates.AsParallel().WithCancellation(cancellationToken).Where(CompiledPredicate);
        }

        public IEnumerable<T> Apply(IEnumerable<T> candidates)
        {
            return Apply(candidates, CancellationToken.None);
        }

        public IQueryable<T> Apply(IQueryable<T> candidates)
        {
            // The expression, not the compiled delegate, is passed so that a query provider can
            // translate it.
            return candidates.Where(Predicate);
        }

        public virtual void Accept(ISpecificationVisitor<T> visitor)
        {
            visitor.Visit(this);
        }
    }
}
