using System;

namespace lornelix.Data
{
	/// <summary>
	/// Serializable so it can cross application-domain boundaries; it has no serialization
	/// constructor, so any added fields are not carried.
	/// </summary>
	[Serializable]
	public class EmptyTemporalValueException : ApplicationException
	{
		private const string message = "TemporalValue is empty.";

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyTemporalValueException"/> class.
		/// </summary>
		public EmptyTemporalValueException() : base(message)
		{
		}
	}
}
