using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LorneLix.Extensions.Generic
{
	public static class GenericExtensions
	{
		/// <summary>
		/// Calls accessor only when obj is non-null; a null result from accessor is passed through
		/// unchanged.
		/// </summary>
		public static TOut GetOrNull<TIn, TOut>(this TIn obj, Func<TIn, TOut> accessor)
			where TIn : class
			where TOut : class
		{
			if (obj != null)
			{
				return accessor(obj);
			}

			return null;
		}

		public static TOut? GetOrNull<TIn, TOut>(this TIn obj, Func<TIn, TOut?> accessor)
			where TIn : class
			where TOut : struct
		{
			if (obj != null)
			{
				return accessor(obj);
			}

			return null;
		}

		/// <summary>
		/// For when copy/pasting this everywhere is a pain, a default can be provided which will be returned in the event of a null error.
		/// </summary>
		/// <typeparam name="TIn"></typeparam>
		/// <typeparam name="TOut"></typeparam>
		/// <param name="obj"></param>
		/// <param name="accessor"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static TOut NullSafeGet<TIn, TOut>(this TIn obj, Func<TIn, TOut> accessor, TOut defaultValue = default(TOut))
			where TIn : class
		{
			if (obj != null)
			{
				return accessor(obj);
			}

			return defaultValue;
		}

		public static TOut GetOrNull<TIn, TOut>(this TIn? obj, Func<TIn, TOut> accessor)
			where TIn : struct
			where TOut : class
		{
			if (obj.HasValue)
			{
				return accessor(obj.Value);
			}

			return null;
		}

		public static TOut? GetOrNull<TIn, TOut>(this TIn? obj, Func<TIn, TOut?> accessor)
			where TIn : struct
			where TOut : struct
		{
			if (obj.HasValue)
			{
				return accessor(obj.Value);
			}

			return null;
		}

		/// <summary>
		/// For when copy/pasting this everywhere is a pain, a default can be provided which will be returned in the event of a null error.
		/// </summary>
		/// <typeparam name="TIn"></typeparam>
		/// <typeparam name="TOut"></typeparam>
		/// <param name="obj"></param>
		/// <param name="accessor"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static TOut NullSafeGet<TIn, TOut>(this TIn? obj, Func<TIn, TOut> accessor, TOut defaultValue = default(TOut))
			where TIn : struct
		{
			if (obj.HasValue)
			{
				return accessor(obj.Value);
			}

			return defaultValue;
		}

		/// <summary>
		/// For when chaining accessors is convenient, just make sure all the set up for this is correct or you'll be... getting... nulls.
		/// </summary>
		/// <typeparam name="TIn"></typeparam>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <param name="obj"></param>
		/// <param name="accessor1"></param>
		/// <param name="accessor2"></param>
		/// <param name="default1"></param>
		/// <param name="defaultOut"></param>
		/// <returns></returns>
		public static T2 NullSafeGet<TIn, T1, T2>(this TIn obj, Func<TIn, T1> accessor1, Func<T1, T2> accessor2, T1 default1 = default(T1), T2 defaultOut = default(T2))
		{
			// Each step falls back to its own default when the value before it is null, so a null
			// default1 makes the whole chain return defaultOut.
			return obj.Get(accessor1, default1).Get(accessor2, defaultOut);
		}

		/// <summary>
		/// For when chaining accessors is convenient, just make sure all the set up for this is correct or you'll be... getting... nulls.
		/// </summary>
		/// <typeparam name="TIn"></typeparam>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="T3"></typeparam>
		/// <param name="obj"></param>
		/// <param name="accessor1"></param>
		/// <param name="accessor2"></param>
		/// <param name="accessor3"></param>
		/// <param name="default1"></param>
		/// <param name="default2"></param>
		/// <param name="defaultOut"></param>
		/// <returns></returns>
		public static T3 NullSafeGet<TIn, T1, T2, T3>(this TIn obj, Func<TIn, T1> accessor1, Func<T1, T2> accessor2, Func<T2, T3> accessor3, T1 default1 = default(T1), T2 default2 = default(T2), T3 defaultOut = default(T3))
		{
			return obj.Get(accessor1, default1).Get(accessor2, default2).Get(accessor3, defaultOut);
		}

		/// <summary>
		/// For when chaining accessors is convenient, just make sure all the set up for this is correct or you'll be... getting... nulls.
		/// </summary>
		/// <typeparam name="TIn"></typeparam>
		/// <typeparam name="T1"></typeparam>
		/// <typeparam name="T2"></typeparam>
		/// <typeparam name="T3"></typeparam>
		/// <typeparam name="T4"></typeparam>
		/// <param name="obj"></param>
		/// <param name="accessor1"></param>
		/// <param name="accessor2"></param>
		/// <param name="accessor3"></param>
		/// <param name="accessor4"></param>
		/// <param name="default1"></param>
		/// <param name="default2"></param>
		/// <param name="default3"></param>
		/// <param name="defaultOut"></param>
		/// <returns></returns>
		public static T4 NullSafeGet<TIn, T1, T2, T3, T4>(this TIn obj, Func<TIn, T1> accessor1, Func<T1, T2> accessor2, Func<T2, T3> accessor3, Func<T3, T4> accessor4, T1 default1 = default(T1), T2 default2 = default(T2), T3 default3 = default(T3), T4 defaultOut = default(T4))
		{
			return obj.Get(accessor1, default1).Get(accessor2, default2).Get(accessor3, default3).Get(accessor4, defaultOut);
		}

		/// <summary>
		/// Unlike the public overloads, this has no class constraint; a non-nullable value type is
		/// never null here, so the accessor always runs.
		/// </summary>
		private static TOut Get<TIn, TOut>(this TIn obj, Func<TIn, TOut> accessor, TOut defaultValue = default(TOut))
		{
			if (obj != null)
			{
				return accessor(obj);
			}

			return defaultValue;
		}

		/// <summary>
		/// With emptyIfNull false, a null obj yields a one-element sequence holding null.
		/// </summary>
		public static IEnumerable<T> ToEnumerable<T>(this T obj, bool emptyIfNull = true)
		{
			if (emptyIfNull
				&& obj == null)
			{
				yield break;
			}

			yield return obj;
		}

		/// <summary>
		/// Returns a new instance of the type, with the same reference as the object being cloned for shallow references in the root.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static T ShallowClone<T>(this T obj)
			where T : new()
		{
			return ShallowCloner<T>.Clone(obj);
		}

		/// <summary>
		/// The compiled cloner is built once per T through the static field and reused by every
		/// later Clone call.
		/// </summary>
		private static class ShallowCloner<T>
			where T : new()
		{
			private static readonly Func<T, T> cloner = GetCloner();

			private static Func<T, T> GetCloner()
			{
				ParameterExpression parameter = Expression.Parameter(typeof(T), "in");

				// Readonly fields cannot be bound in a member initializer, so they keep the values
				// set by the parameterless constructor, not the source's values; constants are
				// skipped since they are not instance state.
				IEnumerable<MemberBinding> memberBindings =
					from field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					where !field.IsInitOnly
					where !field.IsLiteral
					select Expression.Bind(field, Expression.Field(parameter, field));

				// Only fields declared on T are read, so for a variable typed as a base class,
				// fields of the derived runtime type are not copied and the result is always
				// exactly T.
				MemberInitExpression memberInit = Expression.MemberInit(Expression.New(typeof(T)), memberBindings);
				Expression<Func<T, T>> lambda = Expression.Lambda<Func<T, T>>(memberInit, parameter);

				return lambda.Compile();
			}

			public static T Clone(T obj)
			{
				// Reference-typed fields are copied as references, so the clone shares nested
				// objects with obj.
				return cloner(obj);
			}
		}
	}
}
