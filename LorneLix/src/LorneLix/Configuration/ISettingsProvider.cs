namespace LorneLix.Configuration
{
    /// <summary>
    /// A settings provider that both reads and writes typed values by string key, as settings
    /// classes (<see cref="SettingsBase"/>) are handed it.
    /// </summary>
    public interface ISettingsProvider : IReadSettingsProvider, IWriteSettingsProvider
    {
    }
}
