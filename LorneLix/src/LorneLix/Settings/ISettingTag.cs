/*
 * A setting tag, carrying only a string Value.
 */
namespace lornelix.Settings
{
    public interface ISettingTag
    {
        string Value { get; }
    }
}
