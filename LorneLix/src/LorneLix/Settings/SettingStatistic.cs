/*
 * Plain mutable implementation of ISettingStatistic: every property is a settable auto-property
 * with no checks.
 */
using System;

namespace lornelix.Settings
{
    public class SettingStatistic : ISettingStatistic
    {
        public ISettingKey Key { get; set; }
        public int ChangeCount { get; set; }
        public string LastChangedBy { get; set; }

        public DateTimeOffset LastChanged { get; set; }
    }
}
