namespace LorneLix.Configuration
{
    /// <summary>
    /// Interface to represent something that is capable of writing of updating settings, typically this would be used by a dependency injected service so that they can write setting values.
    /// </summary>
    public interface IWriteSettingsProvider
    {
        /// <summary>
        /// Stores the value under the key. For reads of the same key to return it, they should use
        /// the same T.
        /// </summary>
        void WriteValue<T>(string key, T value);
    }
}
