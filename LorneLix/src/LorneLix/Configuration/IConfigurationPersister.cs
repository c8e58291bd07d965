/*
 * Stores configuration by typed key: registers configurable objects and change callbacks, each
 * returning an IDisposable, and lets callers change a setting or read it as a Maybe<T>.
 */
namespace LorneLix.Configuration
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    public interface IConfigurationPersister : IDisposable
    {
        IDisposable RegisterForPersistence<T>(ConfigurationKey<T> key, IConfigurable<T> configurableObject);
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        IDisposable RegisterForConfigurationChange<T>(ConfigurationKey<T> key, Action<ConfigurationKey<T>, T> configurationChangedCallback);
        void ChangeConfiguration<T>(ConfigurationKey<T> key, T configuration);
        Maybe<T> GetConfiguration<T>(ConfigurationKey<T> key);
    }
}
