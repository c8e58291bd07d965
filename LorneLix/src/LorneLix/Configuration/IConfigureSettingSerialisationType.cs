/*
 * Fluent step choosing string or data contract serialisation for a mapping.
 */
namespace LorneLix.Configuration
{
    public interface IConfigureSettingSerialisationType
    {
        IConfigurationMappingBuilder SerialiseAsString();
        IConfigurationMappingBuilder SerialiseAsDataContract();
    }
}
