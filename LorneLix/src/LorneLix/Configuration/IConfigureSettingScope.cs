/*
 * Fluent step choosing whether a mapping is application-wide or per-user.
 */
namespace LorneLix.Configuration
{
    public interface IConfigureSettingScope
    {
        IConfigurationMappingBuilder AsApplicationSetting();
        IConfigurationMappingBuilder AsUserSetting();
    }
}
