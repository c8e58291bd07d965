namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Exception policies for the DataService class.
    /// </summary>
    public sealed class DataServiceExceptionPolicies
    {
        /// <summary>
        /// Fatal exception policy.
        /// </summary>
        public const string Fatal = "DataServiceUpdater Fatal";
        /// <summary>
        /// Critical exception policy.
        /// </summary>
        public const string Critical = "DataServiceUpdater Critical";
        /// <summary>
        /// Noncritical exception policy.
        /// </summary>
        public const string NonCritical = "DataServiceUpdater NonCritical";

        /// <summary>
        /// Default constructor should never be used. Private constructor to enforce that.
        /// </summary>
        private DataServiceExceptionPolicies()
        {
        }
    }
}
