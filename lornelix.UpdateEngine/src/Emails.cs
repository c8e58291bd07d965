/*
 * Holds the support contact address as a compile-time constant string.
 */
namespace lornelix.UpdateEngine
{
    public static class Emails
    {
        public const string Support = "support@vendor.example";
    }
}
