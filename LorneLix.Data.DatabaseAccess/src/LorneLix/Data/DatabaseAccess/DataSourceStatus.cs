namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// The state of a data source. Ok, which the manager loads, saves and tests, and Valid, which
    /// validation sets and the dialogs show, are one state.
    /// </summary>
    public enum DataSourceStatus
    {
        NotValidated,
        Ok,
        Valid = Ok,
        Error,
        Ignored,
        Incomplete
    }
}
