/*
 * Fluent step supplying the settings provider for a mapping, either as a Type or as a
 * SettingsProvider instance.
 */
using System;
using System.Configuration;

namespace LorneLix.Configuration
{
    public interface IConfigureSettingsProvider
    {
        IConfigurationMappingBuilder UseSettingsProviderType(Type type);

        IConfigurationMappingBuilder UseSettingsProvider(System.Configuration.SettingsProvider settingsProvider);
    }
}
