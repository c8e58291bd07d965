/*
 * Fluent combinators that wrap two specifications in an And or Or composite, or one specification
 * in a Not. Each first rejects null operands with ArgumentNullException. Every call builds a new
 * composite around the given operands, and SpecificationBuilder uses these when it lifts parsed
 * NOT, AND and OR terms.
 */
using System;

namespace LorneLix.Data.Specifications
{
    public static class SpecificationExtensions
    {
        public static ISpecification<T> And<T>(this ISpecification<T> left, ISpecification<T> right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return new AndSpecification<T>(left, right);
        }

        public static ISpecification<T> Or<T>(this ISpecification<T> left, ISpecification<T> right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            return new OrSpecification<T>(left, right);
        }

        public static ISpecification<T> Not<T>(this ISpecification<T> specification)
        {
            if (specification == null)
            {
                throw new ArgumentNullException("specification");
            }

            // Repeated calls nest rather than cancel: s.Not().Not() is a Not wrapping a Not.
            return new NotSpecification<T>(specification);
        }
    }
}
