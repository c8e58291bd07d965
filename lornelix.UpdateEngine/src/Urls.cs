/*
 * Provides the documentation web location as a compile-time constant string.
 */
namespace lornelix.UpdateEngine
{
    public static class Urls
    {
        public const string Documentation = "http://install.vendor.example/update-downloads/";
    }
}
