/*
 * Implements the persister as a no-op. Registrations return Disposable.Empty, configuration
 * changes and Dispose do nothing, and lookups return Maybe.Empty whatever the key.
 */
using System;
using LorneLix.Disposables;

namespace LorneLix.Configuration
{
    public sealed class NullConfigurationPersister : IConfigurationPersister
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes" )]
        public static readonly NullConfigurationPersister Instance = new NullConfigurationPersister();

        /// <summary>
        /// Private so that Instance is the only instance; sharing it is harmless because it holds
        /// no state.
        /// </summary>
        private NullConfigurationPersister()
        {
        }

        #region IConfigurationPersister Members

        public IDisposable RegisterForPersistence<T>( ConfigurationKey<T> key, IConfigurable<T> configurableObject )
        {
            return Disposable.Empty;
        }

        public IDisposable RegisterForConfigurationChange<T>( ConfigurationKey<T> key, Action<ConfigurationKey<T>, T> configurationChangedCallback )
        {
            return Disposable.Empty;
        }

        public void ChangeConfiguration<T>( ConfigurationKey<T> key, T configuration )
        {
        }

        public void Dispose()
        {
        }

        public Maybe<T> GetConfiguration<T>( ConfigurationKey<T> key )
        {
            // Callers therefore never find a stored configuration, even right after
            // ChangeConfiguration.
            return Maybe.Empty;
        }

        #endregion
    }
}
