/*
 * Per-key change record: change count, LastChangedBy string and last change time with offset.
 */
using System;

namespace lornelix.Settings
{
    public interface ISettingStatistic
    {
        ISettingKey Key { get; }
        int ChangeCount { get; }
        string LastChangedBy { get; }
        DateTimeOffset LastChanged { get; }
    }
}
