/*
 * Provides a specification that rejects every candidate, as one shared instance per T keyed
 * "false"; applying it to a query or sequence yields nothing.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace lornelix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class FalseSpecification<T> : Specification<T>
    {
        public static readonly FalseSpecification<T> Instance = new FalseSpecification<T>();

        private FalseSpecification() : this("false")
        {
        }

        private FalseSpecification(string key) : base(key)
        {
        }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return x => false;
        }
    }
}
