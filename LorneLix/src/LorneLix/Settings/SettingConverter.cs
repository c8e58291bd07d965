/*
 * Base for setting converters. It uses the stored version to decide whether a serialised value can
 * be read at all and whether it came from an older version. Derived classes supply the text
 * conversion and the version numbers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Settings
{
    public abstract class SettingConverter : ISettingConverter
    {
        protected abstract T ConvertFromSerialisedFormInternal<T>(string value, Version version);

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public abstract SettingSerialisationResult ConvertToSerialisedForm<T>(T value);

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected abstract Version GetCurrentVersionOfType<T>();

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected abstract Version GetMinimumSupportedVersionOfType<T>();

        /// <summary>
        /// Only versions in range are deserialised. With current 2.0 and minimum 1.0: 3.0 gives
        /// VersionTooHigh, 0.9 gives VersionTooLow, 1.5 is read and marked Upgraded, and 2.0 gives
        /// Success. System.Version ranks missing parts lower, so 2.0 is less than 2.0.0.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public virtual SettingDeserialisationResult<T> ConvertFromSerialisedForm<T>(string value, Version version)
        {
            //This can happen if the setting has no version number associated with it (legacy case) 
            if(version == null)
            {
                throw new ArgumentNullException();
            }

            if(version > GetCurrentVersionOfType<T>())
            {
                return SettingDeserialisationResult.CreateVersionTooHigh<T>();
            }

            if(version < GetMinimumSupportedVersionOfType<T>())
            {
                return SettingDeserialisationResult.CreateVersionTooLow<T>();
            }

            var result = ConvertFromSerialisedFormInternal<T>(value, version);
            if(version < GetCurrentVersionOfType<T>())
            {
                return SettingDeserialisationResult.CreateUpgraded(result);
            }
            return SettingDeserialisationResult.CreateSuccess(result);
        }
    }

    /// <summary>
    /// Pairs the serialised text with the version it was written at, which
    /// ConvertFromSerialisedForm later checks.
    /// </summary>
    public class SettingSerialisationResult
    {
        public SettingSerialisationResult(string value, Version version)
        {
            Value = value;
            Version = version;
        }

        public string Value { get; private set; }
        public Version Version { get; private set; }
    }
}
