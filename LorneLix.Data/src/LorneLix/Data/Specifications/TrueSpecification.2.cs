/*
 * Provides a specification that accepts every candidate, as one shared instance per T keyed
 * "true"; the private constructors leave Instance as the only way to obtain it.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace lornelix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    public sealed class TrueSpecification<T> : Specification<T>
    {
        public static readonly TrueSpecification<T> Instance = new TrueSpecification<T>();

        private TrueSpecification() : this("true")
        {
        }

        private TrueSpecification(string key) : base(key)
        {
        }

        protected override Expression<Func<T, bool>> BuildPredicate()
        {
            return x => true;
        }
    }
}
