namespace lornelix.Settings.Configuration
{
    /// <summary>
    /// Maps configuration to the store default, to categories and to individual keys, and resolves
    /// the effective configuration for a key or category. The Map methods return configurators for
    /// fluent setup. The GetConfiguration methods are for the store's own lookup of what applies.
    /// </summary>
    public interface ISettingStoreConfiguration
    {
        /// <summary>
        /// Sets up the default for the setting store.
        /// </summary>
        /// <returns>A setting configurator to be used to set up the default for the setting store.</returns>
        ISettingConfigurator MapDefault();

        /// <summary>
        /// Sets up the configuration for the specific key.
        /// </summary>
        /// <param name="key">The setting key to be used</param>
        ISettingConfigurator MapKey(ISettingKey key);

        /// <summary>
        /// Sets up the configuration for the specific category
        /// </summary>
        /// <param name="category">The category to configure</param>
        ISettingConfigurator MapCategory(ISettingCategory category);

        /// <summary>
        /// Provides an interface to determine the setting configuration for the specific setting key.
        /// </summary>
        /// <param name="key">Determines the configuration information for the settings key passed.</param>
        /// <remarks>This method is intended to be used internally within LorneLix.Spider.</remarks>
        SettingConfiguration GetConfigurationForKey(ISettingKey key);

        /// <summary>
        /// Provides an interface to determine the setting configuration to be used for the specific setting category.
        /// </summary>
        /// <param name="category">Determines the configuration information for the settings category passed.</param>
        /// <remarks>This method is intended to be used internally within LorneLix.Spider.</remarks>
        SettingConfiguration GetConfigurationForCategory(ISettingCategory category);
    }
}
