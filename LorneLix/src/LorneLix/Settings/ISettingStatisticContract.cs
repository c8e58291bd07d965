/*
 * Internal abstract class that explicitly implements Key, ChangeCount, LastChangedBy and
 * LastChanged of ISettingStatistic, each with a getter that throws NotImplementedException.
 * Because the implementations are explicit, they are reachable only through an ISettingStatistic
 * reference.
 */
using System;

namespace lornelix.Settings
{
    /// <summary>
    /// The GeneratedCode attribute makes code analysis tools skip this class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    internal abstract class ISettingStatisticContract : lornelix.Settings.ISettingStatistic
    {
        lornelix.Settings.ISettingKey lornelix.Settings.ISettingStatistic.Key
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        int lornelix.Settings.ISettingStatistic.ChangeCount
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        string lornelix.Settings.ISettingStatistic.LastChangedBy
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
        System.DateTimeOffset lornelix.Settings.ISettingStatistic.LastChanged
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
