namespace LorneLix.Configuration
{
    /// <summary>
    /// Interface to represent something that is capable of reading of retrieving settings, typically this would be used by a dependency injected service so that they can receive settng values.
    /// </summary>
    public interface IReadSettingsProvider
    {
        /// <summary>
        /// Reads the strongly typed value for the specified setting. Will throw an exception if the setting does not exist or the value cannot be read.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="key">The key to the setting.</param>
        /// <returns>The strongly type value of the setting.</returns>
        T ReadValue<T>(string key);

        /// <summary>
        /// Reads the strongly typed value for the specified setting. Will return the default value if the setting does not exist or the value cannot be read.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="key">The key to the setting.</param>
        /// <param name="defaultValue">The default setting if the requested setting is not found.</param>
        /// <returns>The strongly type value of the setting.</returns>
        T ReadValue<T>(string key, T defaultValue);
    }
}
