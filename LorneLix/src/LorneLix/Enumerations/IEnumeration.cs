namespace LorneLix.Enumerations
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>
    /// An enum-like value with a display name.
    /// </summary>
    public interface IEnumeration<out TValue>
    {
        /// <summary>
        /// The value the enumeration stands for.
        /// </summary>
        TValue Value { get; }
        string DisplayName { get; }
    }
}
