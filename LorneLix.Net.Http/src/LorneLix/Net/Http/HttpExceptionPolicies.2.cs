namespace LorneLix.Net.Http
{
	/// <summary>
	/// An <see cref="HttpExceptionPolicies"/> is a class that contains the
	/// Http exception polices. 
	/// </summary>
	public class HttpExceptionPolicies
	{
		/// <summary>
		/// A policy for critical Http exceptions.
		/// </summary>
		public const string Critical = "Http Critical";

		/// <summary>
		/// A policy for low priority Http exceptions.
		/// </summary>
		public const string Low = "Http Low";

		/// <summary>
		/// The private constructor stops instances, so the class only holds the policy name
		/// constants.
		/// </summary>
		private HttpExceptionPolicies()
		{
		}
	}
}
