using System;
using System.Reflection;

namespace LorneLix.Extensions.Exceptions
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// Use like:
		/// try
		/// {
		///		//Big software that does a lot of stuff goes here
		/// }
		/// catch (Exception exception)
		/// {
		///		throw exception.WithPreservedStackTrace();
		/// }
		/// </summary>
		/// <param name="exception"></param>
		/// <returns></returns>
		public static Exception WithPreservedStackTrace(this Exception exception)
		{
			// Marks the current stack trace to be kept so that rethrowing the returned exception
			// appends to it rather than replacing it.
			MethodInfo methodInfo = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.NonPublic | BindingFlags.Instance);
			methodInfo.Invoke(exception, null);

			return exception;
		}
	}
}
