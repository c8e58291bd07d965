namespace lornelix.Enumerations
{
    /// <summary>
    /// Provides a generalised value based enumeration that holds a strongly typed value and also a display name for that value.
    /// </summary>
    /// <typeparam name="TValue">The type of strongly typed value that the enumeration holds.</typeparam>
    public interface IEnumeration<out TValue>
    {
        /// <summary>
        /// Gets the strongly typed value of the enumeration.
        /// </summary>
        TValue Value { get; }

        /// <summary>
        /// Gets the display name of the enumeration.
        /// </summary>
        string DisplayName { get; }
    }
}
