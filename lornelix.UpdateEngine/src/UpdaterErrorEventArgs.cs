using System;

namespace lornelix.UpdateEngine {
    /// <summary>
    /// These arguments are used in the UpdaterError event when anything runtime happens to cause an error.
    /// </summary>
    public class UpdaterErrorEventArgs : EventArgs {
        private Exception _Error;

        /// <summary>
        /// ex must be non-null when raised through UpdaterBase, which logs its type.
        /// </summary>
        public UpdaterErrorEventArgs(Exception ex) {
            _Error = ex;
        }

        public Exception Error {
            get { return _Error; }
        }
    }
}
