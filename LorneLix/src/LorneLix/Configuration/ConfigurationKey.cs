using System;

namespace LorneLix.Configuration
{
    /// <summary>
    /// Names a configuration entry. Keys are equal when their names are (ordinal), whatever value
    /// type they carry, so a plain string key finds what a typed key stored and a registration of
    /// one type is found by a key of another.
    /// </summary>
    public class ConfigurationKey : IEquatable<ConfigurationKey>
    {
        public ConfigurationKey(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public static implicit operator ConfigurationKey(string key) => new ConfigurationKey(key);

        public bool Equals(ConfigurationKey other) => !ReferenceEquals(other, null) && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigurationKey);

        public override int GetHashCode() => HashCodeHelper.ComputeHashCode(Key);

        public override string ToString() => Key;
    }

    /// <summary>
    /// A key for values of type T, with the value a persister hands out when it holds none.
    /// </summary>
    public class ConfigurationKey<T> : ConfigurationKey
    {
        public ConfigurationKey(string key)
            : base(key)
        {
        }

        public ConfigurationKey(string key, T defaultValue)
            : base(key)
        {
            Default = Maybe.Create(defaultValue);
        }

        /// <summary>
        /// Empty when the key was made without a default.
        /// </summary>
        public Maybe<T> Default { get; }
    }
}
