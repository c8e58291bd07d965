namespace lornelix.Settings
{
    /// <summary>
    /// A setting that is strongly typed. 
    /// </summary>
    public interface ISetting<out T> : ISetting
    {
        /// <summary>
        /// Hides the untyped Key and Data of ISetting with typed versions.
        /// </summary>
        ISettingKey<T> Key { get; }
        T Data { get; }
    }
}
