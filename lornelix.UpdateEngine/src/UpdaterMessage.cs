using System;

namespace lornelix.UpdateEngine {
    ///<summary>
    /// Updater messages derive from this base message type. Each updater should be
    /// clear on what it's unique messages are, because these should be the only way
    /// that this updater can communicate with other updaters it interfaces with.
    ///</summary>
    [Serializable()]
    public abstract class UpdaterMessage {
        private object _Sender;
        private Guid _UniqueId;

        /// <summary>
        /// Private, so derived messages must use the protected constructor, which always sets a
        /// sender and a new UniqueId.
        /// </summary>
        private UpdaterMessage() {
        }

        protected UpdaterMessage(object sender) {
            _Sender = sender;
            // A fresh id per instance, so two messages never share one even when their content is
            // equal.
            _UniqueId = Guid.NewGuid();
        }

        public object Sender {
            get { return _Sender; }
        }

        public Guid UniqueId {
            get { return _UniqueId; }
        }
    }
}
