namespace lornelix.Settings
{
    /// <summary>
    /// A strongly typed setting key. This ensures that properties which take a setting key are 
    /// strongly typed.
    /// </summary>
    /// <remarks>Note that a setting key is always a reference to an actual setting, however a setting
    /// may exist, whether it has been set or not.</remarks>
    public interface ISettingKey<out T> : ISettingKey
    {
        /// <summary>
        /// A strongly typed default value to be supplied for this setting. The value has
        /// already been converted/parsed.
        /// </summary>
        IMaybe<T> Default { get; }
    }
}
