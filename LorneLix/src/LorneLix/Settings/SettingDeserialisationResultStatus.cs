/*
 * Outcomes of deserialising a setting, numbered from 1, so the default value 0 matches no member.
 */
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public enum SettingDeserialisationResultStatus
    {
        Success = 1,
        Upgraded = 2,
        VersionTooLow = 3,
        VersionTooHigh = 4
    }
}
