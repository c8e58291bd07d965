/*
 * Converts typed values to serialised results and back, taking a Version when reading back.
 */
using System;

namespace lornelix.Settings
{
    public interface ISettingConverter
    {
        SettingSerialisationResult ConvertToSerialisedForm<T>(T value);

        SettingDeserialisationResult<T> ConvertFromSerialisedForm<T>(string value, Version version);
    }
}
