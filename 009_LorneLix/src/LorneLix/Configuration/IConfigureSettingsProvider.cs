using System;
using System.Configuration;

namespace lornelix.Configuration
{
    /// <summary>
    /// Names the settings provider for a mapping, either by its type or as a ready instance.
    /// </summary>
    public interface IConfigureSettingsProvider
    {
        IConfigurationMappingBuilder UseSettingsProviderType(Type type);

        IConfigurationMappingBuilder UseSettingsProvider(SettingsProvider settingsProvider);
    }
}
