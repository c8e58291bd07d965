/*
 * Carries a status text from a sender as a serializable UpdaterMessage.
 */
using System;

namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Message class to pass a Status message
    /// </summary>
    [System.Serializable()]
    public class StatusMessage : UpdaterMessage
    {
        #region private data
        private string _Status;
        #endregion
        #region public properties
        public string Status { get { return _Status; } set { _Status = value; } }
        #endregion
        #region constructor
        /// <summary>
        /// Only code in this assembly can create a status message, but any holder can change the
        /// text through the public Status setter.
        /// </summary>
        internal StatusMessage(object sender, string status)
            : base(sender)
        {
            _Status = status;
        }
        #endregion
    }
}
