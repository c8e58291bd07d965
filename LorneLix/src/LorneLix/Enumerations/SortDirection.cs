/*
 * The two sort directions, Ascending and Descending, as a plain enumeration.
 */
namespace lornelix.Enumerations
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
