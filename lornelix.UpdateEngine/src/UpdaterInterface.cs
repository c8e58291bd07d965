namespace lornelix.UpdateEngine {
    public class UpdaterInterface : System.Windows.Forms.UserControl, lornelix.UpdateEngine.IUpdaterInterface {
        /// <summary>
        /// A null lease keeps remoting proxies to this control valid indefinitely.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }

        private System.ComponentModel.Container components = null;

        public UpdaterInterface() {
            // Required for Windows Form Designer support
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        #endregion

        #region IUpdaterInterface Members

        /// <summary>
        /// Subscribes before replaying the stored messages, so nothing raised after this point is
        /// missed. For UpdaterBase the replay covers roughly the last 30 minutes.
        /// </summary>
        public void AddSubscribtion(IUpdater iUpdater) {
            lock (this) {
                iUpdater.UpdaterMessage += iUpdater_UpdaterMessage;
                foreach (UpdaterMessageEventArgs e in iUpdater.Messages) {
                    iUpdater_UpdaterMessage(iUpdater, e);
                }
            }
        }

        /// <summary>
        /// Override to handle messages; it is called both for replayed history and for live events.
        /// </summary>
        public virtual void iUpdater_UpdaterMessage(object sender, UpdaterMessageEventArgs e) {
            
        }

        #endregion
    }
}
