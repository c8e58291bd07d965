#region Usings

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Text;

#endregion

namespace LorneLix.Extensions
{
    public static class TypeExtensions
    {
        #region Methods

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static String GetFriendlyName(this System.Type type)
        {
            // Arguments are formatted recursively. For example, Dictionary<string, List<int>>
            // becomes "Dictionary<String, List<Int32>>".
            if (type.IsGenericType)
            {
                var sb = new StringBuilder();
                // Strips the backtick arity suffix, so "List`1" becomes "List".
                sb.Append(type.Name.Split('`')[0]);
                sb.Append("<");
                var args = type.GetGenericArguments();
                for (int i = 0; i < args.Length; i++)
                {
                    var arg = args[i];
                    sb.Append(GetFriendlyName(arg));
                    if (i + 1 < args.Length)
                    {
                        sb.Append(", ");
                    }
                }
                sb.Append(">");
                return sb.ToString();
            }

            return type.Name;
        }
        /// <summary>
        /// Creates a function to get the value of a field
        /// Faster then Field.GetValue, however due to the
        /// added overhead it's more suitable to repeated calls
        /// of the delegate then a single call (1.5 to 2 slower then regular declaration, faster after 4 calls).
        /// For one accesses prefer regular field definition or Field.GetValue,
        /// However when constructing classes that need to access one or more fields several times, this method can
        /// become quite faster.
        /// </summary>
        /// <typeparam name="T">The base type (can be an interface)</typeparam>
        /// <typeparam name="TField">The type of the field (usually object)</typeparam>
        /// <param name="type">The type from which the value is taken</param>
        /// <param name="fieldName">The name of the field that's value is returned</param>
        /// <returns>A function that can be reused to access the field value</returns>
        public static Func<T, TField> CreateGetFieldDelegate<T, TField>(this Type type, string fieldName)
        {
            //This was created after reviewing the following:
            // http://www.codeproject.com/KB/cs/FastMember.aspx#xx2036718xx
            ParameterExpression instance = Expression.Parameter(typeof(T));
            // T is converted to type, so T can be a base class or an interface. An unknown
            // fieldName throws ArgumentException. The field type must be reference-assignable to
            // TField, so an int field read as object throws here. Compilation is paid once, so
            // callers should keep the delegate.
            return Expression.Lambda<Func<T, TField>>(
                Expression.Field(Expression.Convert(instance, type), fieldName), instance).Compile();
        }

        #endregion
    }
}
