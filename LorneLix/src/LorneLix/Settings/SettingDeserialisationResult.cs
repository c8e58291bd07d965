/*
 * Outcome of reading a serialised setting: the value plus one of four statuses. The generic
 * class's private constructor means results come only from its factory methods. The static
 * non-generic SettingDeserialisationResult forwards to those methods, so callers can write
 * CreateSuccess(value) and let T be inferred.
 */
using System;

namespace lornelix.Settings
{
    public class SettingDeserialisationResult<T>
    {
        private SettingDeserialisationResult(T value, SettingDeserialisationResultStatus status)
        {
            Value = value;
            Status = status;
        }

        public T Value { get; private set; }

        public Version Version { get; private set; }

        public SettingDeserialisationResultStatus Status { get; private set; }

        public static SettingDeserialisationResult<T> CreateSuccess(T value)
        {
            return new SettingDeserialisationResult<T>(value, SettingDeserialisationResultStatus.Success);
        }

        /// <summary>
        /// Marks a value read from an older stored version, as chosen by
        /// SettingConverter.ConvertFromSerialisedForm.
        /// </summary>
        public static SettingDeserialisationResult<T> CreateUpgraded(T value)
        {
            return new SettingDeserialisationResult<T>(value, SettingDeserialisationResultStatus.Upgraded);
        }

        /// <summary>
        /// A version outside the supported range carries default(T) as its value, so check Status
        /// before using Value.
        /// </summary>
        public static SettingDeserialisationResult<T> CreateVersionTooLow()
        {
            return new SettingDeserialisationResult<T>(default(T), SettingDeserialisationResultStatus.VersionTooLow);
        }

        public static SettingDeserialisationResult<T> CreateVersionTooHigh()
        {
            return new SettingDeserialisationResult<T>(default(T), SettingDeserialisationResultStatus.VersionTooHigh);
        }
    }

    public static class SettingDeserialisationResult
    {
        public static SettingDeserialisationResult<T> CreateSuccess<T>(T value)
        {
            return SettingDeserialisationResult<T>.CreateSuccess(value);
        }

        public static SettingDeserialisationResult<T> CreateUpgraded<T>(T value)
        {
            return SettingDeserialisationResult<T>.CreateUpgraded(value);
        }

        /// <summary>
        /// There is no argument to infer T from, so callers must give it, e.g.
        /// CreateVersionTooLow&lt;T&gt;().
        /// </summary>
        public static SettingDeserialisationResult<T> CreateVersionTooLow<T>()
        {
            return SettingDeserialisationResult<T>.CreateVersionTooLow();
        }

        public static SettingDeserialisationResult<T> CreateVersionTooHigh<T>()
        {
            return SettingDeserialisationResult<T>.CreateVersionTooHigh();
        }
    }
}
