/*
 * Specification whose predicate rejects every candidate. The constructors are private, so the
 * static Instance is the only object the code creates per closed type T, and it carries the key
 * "false". Equality and hashing depend solely on the runtime type, since the class holds no state.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class FalseSpecification<T> : Specification<T>, IEquatable<FalseSpecification<T>>
    {
        public static readonly FalseSpecification<T> Instance = new FalseSpecification<T>();

        FalseSpecification() : this("false")
        { }

        FalseSpecification(string key) : base(key)
        { }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return x => false;
        }

        /// <summary>
        /// Any non-null FalseSpecification&lt;T&gt; counts as equal, because no instance carries
        /// distinguishing state.
        /// </summary>
        public bool Equals(FalseSpecification<T> other)
        {
            if (other == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A specification of another kind becomes null under the cast and so compares unequal.
        /// </summary>
        public override bool Equals(ISpecification<T> other)
        {
            return Equals(other as FalseSpecification<T>);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
