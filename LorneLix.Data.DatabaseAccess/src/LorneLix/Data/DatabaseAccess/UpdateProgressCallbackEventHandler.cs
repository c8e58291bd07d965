namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// Receives the share of rows written so far during an update.
    /// </summary>
    public delegate void UpdateProgressCallbackEventHandler(UpdateProgressCallbackEventArgs e);
}
