/*
 * Builder step that sets either a section name or a settings key, each returning the mapping
 * builder.
 */
namespace LorneLix.Configuration
{
    public interface IConfigureSectionName
    {
        IConfigurationMappingBuilder WithSectionName(string sectionName);
        IConfigurationMappingBuilder WithSettingsKey(string settingsKey);
    }
}
