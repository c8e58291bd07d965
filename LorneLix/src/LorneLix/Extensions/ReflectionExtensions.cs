/*
 * Returns the name of the member that a lambda such as () => item.Name reads, so code can refer to
 * a property without a hard-coded string. The receiver is ignored; it only makes the method
 * callable on any object.
 */
#region Usings

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

#endregion

namespace LorneLix.Extensions
{
    public static class ReflectionExtensions
    {
        #region Methods

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "toGetPropertyNameFrom", Justification = "Parameter toGetPropertyNameFrom is used to apply this method as an extension to any object.")]
        public static string GetPropertyName<TProperty>(
            this object toGetPropertyNameFrom,
            Expression<Func<TProperty>> property)
        {
            if (property == null) throw new ArgumentNullException("property");
            var lambdaBody = property.Body as MemberExpression;
            // Any MemberExpression is accepted, so fields pass as well. A method call, or a body
            // wrapped in a Convert node, is rejected.
            if (lambdaBody == null) throw new NotSupportedException("Only use expressions that call a single property");
            return lambdaBody.Member.Name;
        }

        #endregion
    }
}
