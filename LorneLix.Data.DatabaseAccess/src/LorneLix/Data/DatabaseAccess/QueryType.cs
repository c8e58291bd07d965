namespace LorneLix.Data.DatabaseAccess
{
    /// <summary>
    /// Which command of a data adapter a configured DataCommand is.
    /// </summary>
    public enum QueryType
    {
        None,
        Select,
        Insert,
        Update,
        Delete
    }
}
