/*
 * Strips or replaces characters that the platform forbids in file names.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace LorneLix.Extensions.IO
{
	public static class IOExtensions
	{
		public static string ToValidFileName(this string name)
		{
			return ToValidFileName(name, string.Empty);
		}

		public static string ToValidFileName(this string name, string replaceWith)
		{
			string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
			// The first alternative removes trailing dots at the end of the name. The second
			// removes each run of invalid characters, so "a:b." becomes "ab" with the default
			// empty replacement.
			string invalidReStr = string.Format(CultureInfo.InvariantCulture, @"([{0}]*\.+$)|([{0}]+)", invalidChars);

			return Regex.Replace(name, invalidReStr, replaceWith);
		}
	}
}
