/*
 * Untyped view of a stored setting: its key, name, tags and change count, the value with a HasData
 * flag and a DataException, plus security and upgrade status.
 */
using System;
using System.Collections.Generic;
using lornelix.Security;

namespace lornelix.Settings
{
    /// <summary>
    /// A setting whose value is not strongly typed.
    /// </summary>
    public interface ISetting
    {
        ISettingKey Key { get; }
        string Name { get; }
        IEnumerable<ISettingTag> Tags { get; }
        int ChangeCount { get; }
        bool HasData { get; }
        Exception DataException { get; }
        object Data { get; }
        ISecurityInformation SecurityInformation { get; }
        bool SaveWillUpgrade { get; }
    }
}
