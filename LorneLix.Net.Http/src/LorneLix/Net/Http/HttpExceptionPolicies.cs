namespace LorneLix.Net.Http
{
    /// <summary>
    /// Convenience class for referencing the exception policies defined for the Http namespace.
    /// </summary>
    public class HttpExceptionPolicies
    {
        /// <summary>
        /// The Critical Http policy name.
        /// </summary>
        public const string Critical = "Http Critical";

        /// <summary>
        /// The Low Http policy name.
        /// </summary>
        public const string Low = "Http Low";

        /// <summary>
        /// Private constructor keeps this class from being instantiated; only its constants are
        /// meant to be used.
        /// </summary>
        private HttpExceptionPolicies() { }
    }
}
