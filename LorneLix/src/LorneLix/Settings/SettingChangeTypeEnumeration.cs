/*
 * Underlying values follow declaration order: Added 0, Deleted 1, Updated 2.
 */
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public enum SettingChangeTypeEnumeration
    {
        Added,
        Deleted,
        Updated
    }
}
