/*
 * Object that takes settings for a configuration key and raises an event when its configuration
 * changes.
 */
namespace LorneLix.Configuration
{
    using System;

    public interface IConfigurable<T>
    {
        void ApplySettings(ConfigurationKey key, T settings);
        event EventHandler<ConfigurationChangedEventArgs<T>> ConfigurationChanged;
    }
}
