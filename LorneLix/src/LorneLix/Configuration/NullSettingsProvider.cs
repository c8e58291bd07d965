/*
 * Provides one shared settings provider that holds nothing. Reads with a default return that
 * default, reads without one throw KeyNotFoundException, and writes are discarded.
 */
using System.Collections.Generic;
using System.Globalization;

namespace LorneLix.Configuration
{
	internal sealed class NullSettingsProvider : 
		ISettingsProvider,
		IReadSettingsProvider,
		IWriteSettingsProvider
	{
		public static readonly NullSettingsProvider
			Instance = new NullSettingsProvider();

		private NullSettingsProvider()
		{
		}

		public T ReadValue<T>(string key)
		{
			throw new KeyNotFoundException(string.Format(
				CultureInfo.InvariantCulture,
				"Key '{0}' was not found",
				key));
		}

		public T ReadValue<T>(string key, T defaultValue)
		{
			return defaultValue;
		}

		public void WriteValue<T>(string key, T value)
		{
		}
	}
}
