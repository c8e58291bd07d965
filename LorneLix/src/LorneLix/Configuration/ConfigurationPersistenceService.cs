using System;

namespace LorneLix.Configuration
{
    /// <summary>
    /// Represents the application wide configuration persister
    /// </summary>
    public static class ConfigurationPersistenceService
    {
        /// <summary>
        /// Volatile so a persister swapped in by Set on one thread is seen by Get on others; starts
        /// as an in-memory persister, so Get never returns null.
        /// </summary>
        private static volatile IConfigurationPersister _settingsPersister = new InMemoryPersister();

        /// <summary>
        /// Gets the currently registered configuration persister
        /// </summary>
        /// <returns>The registered configuration persister</returns>
        public static IConfigurationPersister Get()
        {
            return _settingsPersister;
        }

        /// <summary>
        /// Statically registers the specified configuration persister
        /// </summary>
        /// <param name="settingsPersister">the configuration persister</param>
        public static void Set( IConfigurationPersister settingsPersister )
        {
            // Rejecting null keeps the rule that Get always yields a usable persister.
            if( settingsPersister == null )
            {
                throw new ArgumentNullException( "settingsPersister" );
            }
            _settingsPersister = settingsPersister;
        }
    }
}
