namespace lornelix.Utilities.Logging
{
    /// <summary>
    /// Base of the loggers that write LogMessages to a store such as a text file.
    /// </summary>
    public abstract class InnerLogger
    {
        public abstract void LogMessage(LogMessage message);

        /// <summary>
        /// The text of the log being written now.
        /// </summary>
        public abstract string CurrentLog();

        /// <summary>
        /// The path of the log being written now.
        /// </summary>
        public abstract string PrintLogAndReturnFile();

        /// <summary>
        /// Called once a logger's store is ready, to write what was held back before it was; the
        /// base holds nothing back.
        /// </summary>
        protected virtual void writeOutPreLogs()
        {
        }
    }
}
