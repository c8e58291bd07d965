using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using lornelix.Data.Specifications.Visitors;

namespace lornelix.Data.Specifications
{
    [GeneratedCode("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    [ContractClassFor(typeof(ISpecification<>))]
    public abstract class ISpecificationContract<T> : ISpecification<T>
    {
        string ISpecification<T>.Key
        {
            get { throw new NotImplementedException(); }
        }

        void ISpecification<T>.Accept(ISpecificationVisitor<T> visitor)
        {
            throw new NotImplementedException();
        }

        IEnumerable<T> ISpecification<T>.Apply(IEnumerable<T> candidates)
        {
            throw new NotImplementedException();
        }

        IEnumerable<T> ISpecification<T>.Apply(IEnumerable<T> candidates, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        IQueryable<T> ISpecification<T>.Apply(IQueryable<T> candidates)
        {
            throw new NotImplementedException();
        }

        Expression<Func<T, bool>> ISpecification<T>.Predicate
        {
            get { throw new NotImplementedException(); }
        }
    }
}
