/*
 * Holds configuration objects in a plain dictionary for the life of the persister. Disposal clears
 * it after the base class's own cleanup, so nothing stored survives disposal.
 */
using System.Collections.Generic;

namespace LorneLix.Configuration
{
	public class InMemoryPersister : ConfigurationPersisterBase
	{
		private readonly Dictionary<ConfigurationKey, object> settings
			= new Dictionary<ConfigurationKey, object>();

		public void MapKeyToConfiguration(string key, object configuration)
		{
			settings[key] = configuration;
		}

		protected override bool TryGetConfiguration<T>(ConfigurationKey<T> key, out T configuration)
		{
			object value;
			// A stored value of another type, or a stored null, reads as not found.
			if (settings.TryGetValue(key, out value) && value is T)
			{
				configuration = (T) value;
				return true;
			}
			
			configuration = default(T);
			return false;
		}

		protected override void PersistConfiguration<T>(ConfigurationKey<T> key, T configuration)
		{
			settings[key] = configuration;
		}

		protected override void DisposeManagedResources()
		{
			base.DisposeManagedResources();
			settings.Clear();
		}
	}
}
