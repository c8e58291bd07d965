using System;

namespace LorneLix.Configuration
{
    /// <summary>
    /// Raised by an <see cref="IConfigurable{T}"/> whose settings changed, so its persister stores
    /// them and passes them to the other registrations of the key.
    /// </summary>
    public class ConfigurationChangedEventArgs<T> : EventArgs
    {
        public ConfigurationChangedEventArgs(ConfigurationKey<T> key, T configuration)
        {
            Key = key;
            Configuration = configuration;
        }

        public ConfigurationKey<T> Key { get; }

        public T Configuration { get; }
    }
}
