namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// How the manager runs: Normal keeps every connection string of a database type (backups for
    /// failover); Single keeps only the active one. Both is for settings that apply in either mode
    /// (a database type's InstallAllowedInMode).
    /// </summary>
    public enum Mode
    {
        Normal,
        Single,
        Both
    }

    /// <summary>
    /// The modes the manager's callers run in.
    /// </summary>
    public static class DataAccessManagerMode
    {
        /// <summary>
        /// An updater keeps one connection string per database type.
        /// </summary>
        public const Mode Updater = Mode.Single;
    }
}
