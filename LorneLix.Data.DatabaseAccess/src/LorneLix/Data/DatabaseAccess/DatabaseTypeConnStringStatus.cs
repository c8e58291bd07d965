namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// The state of one connection string. Valid, which a connection test sets, and Ok, which the
    /// manager looks for when it picks a fallback, are one state.
    /// </summary>
    public enum DatabaseTypeConnStringStatus
    {
        NotValidated,
        Active,
        Valid,
        Ok = Valid,
        Error,
        InvalidVersion
    }
}
