/*
 * Turns a reflected property or field into a lambda t => (TMember)t.Member. It first checks that
 * the member belongs to T and that its type is assignable to TMember. The one-type-argument
 * overload fixes TMember to object.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace LorneLix.Extensions.Expressions
{
	public static class ExpressionExtensions
	{
		public static Expression<Func<T, object>> AsLambdaExpression<T>(this MemberInfo memberInfo)
		{
			return memberInfo.AsLambdaExpression<T, object>();
		}

		public static Expression<Func<T, TMember>> AsLambdaExpression<T, TMember>(this MemberInfo memberInfo)
		{
			if (memberInfo == null)
			{
				throw new ArgumentNullException("memberInfo");
			}

			// Members declared on a base type are accepted for a derived T, because the check asks
			// whether the declaring type is assignable from T.
			if (!memberInfo.DeclaringType.IsAssignableFrom(typeof(T)))
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Declaring type '{0}' is not assignable to target type '{1}'", memberInfo.DeclaringType, typeof(T)));
			}

			Type returnType;

			if (memberInfo is PropertyInfo property)
			{
				returnType = property.PropertyType;
			}
			else if (memberInfo is FieldInfo field)
			{
				returnType = field.FieldType;
			}
			else
			{
				throw new NotSupportedException("Only Property and Field members are currently supported");
			}

			// An int property requested as object passes this check, while a string property
			// requested as int throws.
			if (!typeof(TMember).IsAssignableFrom(returnType))
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Member return type '{0}' cannot be converted to '{1}'", returnType, typeof(TMember)));
			}

			var targetParameter = Expression.Parameter(typeof(T));
			var memberExpression = Expression.MakeMemberAccess(targetParameter, memberInfo);
			// The conversion boxes value-type members when TMember is object, and casts to a base
			// type otherwise.
			var convertExpression = Expression.Convert(memberExpression, typeof(TMember));
			var lambda = Expression.Lambda<Func<T, TMember>>(convertExpression, targetParameter);

			return lambda;
		}
	}
}
