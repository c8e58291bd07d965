/*
 * Keeps settings in a thread-safe in-memory map of strings. Writes turn each value into an
 * invariant-culture string with its type's TypeDescriptor converter. Reads turn that string back
 * through the base CoerceValue.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;

namespace LorneLix.Configuration
{
	public class DictionarySettingsProvider : SettingsProvider
	{
		protected readonly ConcurrentDictionary<string, string> DataStore
			= new ConcurrentDictionary<string, string>();

		public DictionarySettingsProvider()
		{
		}

		protected override bool TryReadValue<T>(string key, out T result)
		{
			string stringValue;
			if (!DataStore.TryGetValue(key, out stringValue))
			{
				result = default(T);
				return false;
			}

			result = CoerceValue<T>(stringValue);
			return true;
		}

		public override void WriteValue<T>(string key, T value)
		{
			var converter = TypeDescriptor.GetConverter(typeof(T));
			var stringValue = (string)converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));
			// A later write to the same key replaces the stored string.
			DataStore.AddOrUpdate(
				key,
				stringValue,
				(k, oldValue) => stringValue);
		}
	}
}
