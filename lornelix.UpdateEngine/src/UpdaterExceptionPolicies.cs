/*
 * Names an exception policy as a string constant, and its private constructor stops instances.
 */
namespace lornelix.UpdateEngine
{
    public class UpdaterExceptionPolicies
    {
        public const string Low = "Updater Low";

        private UpdaterExceptionPolicies()
        {
        }
    }
}
