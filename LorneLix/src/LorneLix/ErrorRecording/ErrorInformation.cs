/*
 * Holds an error's message text together with its related exception.
 */
using System;

namespace LorneLix.ErrorRecording
{
	public class ErrorInformation
	{
		public string Message { get; set; }

		public Exception Exception { get; set; }
	}
}
