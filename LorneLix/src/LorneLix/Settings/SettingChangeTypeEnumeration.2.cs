/*
 * Kinds of setting change, with None alongside Added, Updated and Deleted.
 */
namespace lornelix.Settings
{
    public enum SettingChangeTypeEnumeration
    {
        None,
        Added,
        Updated,
        Deleted
    }
}
