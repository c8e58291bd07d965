/*
 * Explicitly implements ISettingConverter with both members throwing NotImplementedException. The
 * class is abstract, and the GeneratedCode attribute makes code analysis tools skip it.
 */
using System;

namespace lornelix.Settings
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Marked as GeneratedCode to prevent code analysis from complaining.", "0")]
    public abstract class ISettingConverterContract : lornelix.Settings.ISettingConverter
    {
        /// <summary>
        /// As an explicit implementation, this body is reachable only through an ISettingConverter
        /// reference.
        /// </summary>
        lornelix.Settings.SettingSerialisationResult lornelix.Settings.ISettingConverter.ConvertToSerialisedForm<T>(
            T value)
        {
            throw new System.NotImplementedException();
        }
        lornelix.Settings.SettingDeserialisationResult<T> lornelix.Settings.ISettingConverter.ConvertFromSerialisedForm<T>(
            string value, System.Version version)
        {
            throw new System.NotImplementedException();
        }
    }
}
