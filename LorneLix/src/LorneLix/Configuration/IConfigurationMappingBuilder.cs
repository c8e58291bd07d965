namespace LorneLix.Configuration
{
    /// <summary>
    /// Describes where and how <see cref="SettingsProviderConfigurationPersister"/> keeps one key
    /// (or, from MapDefault, every key not mapped on its own); each step returns the builder.
    /// </summary>
    public interface IConfigurationMappingBuilder :
        IConfigureSectionName,
        IConfigureSettingScope,
        IConfigureSettingSerialisationType,
        IConfigureSettingsProvider,
        IConfigureTypeConverter
    {
    }
}
