using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace LorneLix.Data.Specifications
{
  /// <summary>
  /// The Specification interface. This interface must be implemented in order to create a specification object.
  /// </summary>
  public interface ISpecification<T> : IEquatable<ISpecification<T>>
  {
    /// <summary>
    /// A string key identifying this specification.
    /// </summary>
    string Key { get; }

    /// <summary>
    /// Accepts a specification visitor.
    /// </summary>
    void Accept(ISpecificationVisitor<T> visitor);

    /// <summary>
    /// Applies the specification to candidate objects (<paramref name="candidates" />) and returns those that match the criteria.
    /// </summary>
    /// <param name="candidates">Objects of type <typeparamref name="T" /> that will be filtered according to the specification.</param>
    /// <returns>Filtered results of type <typeparamref name="T" />.</returns>
    IEnumerable<T> Apply(IEnumerable<T> candidates);

    /// <summary>
    /// Applies the specification to candidate objects (<paramref name="candidates" />) and returns those
    /// that match the criteria.
    /// </summary>
    /// <param name="candidates">Objects of type <typeparamref name="T" /> that will be filtered according to the specification.</param>
    /// <param name="cancellationToken">The cancellation token to watch for.</param>
    /// <returns>Filtered results of type <typeparamref name="T" />.</returns>
    IEnumerable<T> Apply(IEnumerable<T> candidates, CancellationToken cancellationToken);

    /// <summary>
    /// Applies the specification to the candidate objects (<paramref name="candidates" />) returning
    /// those that match the criteria, but in a queryable implementation (for LINQ).
    /// </summary>
    /// <param name="candidates">Queryable (LINQ) list of objects of type <typeparamref name="T" /> that will be filtered according to the specification.</param>
    /// <returns>Filtered queryable (LINQ) results of type <typeparamref name="T" />.</returns>
    IQueryable<T> Apply(IQueryable<T> candidates);

    /// <summary>
    /// The expression represented by this <see cref="ISpecification{T}"/> instance, for injecting into LINQ queries and the like.
    /// </summary>
    Expression<Func<T, bool>> Predicate { get; }
  }
}
