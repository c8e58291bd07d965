/*
 * Holds shared instances of the five decimal comparison operators and gives subclasses equality by
 * runtime type. Any two instances of one concrete type are equal and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace LorneLix.Data.Specifications
{
    [DataContract(Namespace = "LorneLix.DataContracts")]
    [KnownType("GetKnownTypesForSerialization")]
    public abstract class DecimalComparisonOperator
    {
        public static IDecimalComparisonOperator EqualTo = new DecimalEqualityOperator();
        public static IDecimalComparisonOperator GreaterThan = new DecimalGreaterThanOperator();
        public static IDecimalComparisonOperator LessThan = new DecimalLessThanOperator();
        public static IDecimalComparisonOperator GreaterThanOrEqual = new DecimalGreaterThanOrEqualOperator();
        public static IDecimalComparisonOperator LessThanOrEqual = new DecimalLessThanOrEqualOperator();

        public override bool Equals(Object obj)
        {
            return obj != null && obj.GetType() == this.GetType();
        }

        public override int GetHashCode()
        {
            return this.GetType().GetHashCode();
        }

    	public static IEnumerable<Type> GetKnownTypesForSerialization()
    	{
			// Lists each non-abstract type in the assembly of IDecimalComparisonOperator that
			// implements that interface. This lets the data-contract serializer accept those types
			// where this abstract type is declared.
			return Assembly.GetAssembly(typeof(IDecimalComparisonOperator)).GetTypes()
						   .Where(a => !a.IsAbstract && a.GetInterfaces().Contains (typeof (IDecimalComparisonOperator)));
    	}
    }
}
