namespace lornelix.Utilities.Logging
{
    /// <summary>
    /// How important a logged message is; TextLogger writes the name into each entry.
    /// </summary>
    public enum LogPriority
    {
        Verbose,
        Information,
        Warning,
        Error,
        Critical
    }
}
