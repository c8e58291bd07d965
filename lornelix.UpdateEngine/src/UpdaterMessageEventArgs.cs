using System;

namespace lornelix.UpdateEngine {
    /// <summary>
    /// These arguments capture the UpdaterMessage that is raised by any updater to communicate with
    /// other updaters within UpdateEngine.
    /// </summary>
    [Serializable()]
    public class UpdaterMessageEventArgs : EventArgs {
        /// <summary>
        /// Serializable, so the message can be copied by value across remoting boundaries; its
        /// Sender must then be serializable too.
        /// </summary>
        private UpdaterMessage _Message;

        public UpdaterMessageEventArgs(UpdaterMessage message) {
            _Message = message;
        }

        public UpdaterMessage Message {
            get { return _Message; }
        }
    }
}
