/*
 * Two access levels: Read alone, or ReadWrite covering both operations.
 */
namespace lornelix.Security
{
    public enum AccessRightsEnumeration
    {
        Read,
        ReadWrite
    }
}
