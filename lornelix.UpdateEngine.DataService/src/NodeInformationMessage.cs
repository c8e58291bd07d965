/*
 * Carries a node tag, an information text and error and remove flags from a sender as an
 * UpdaterMessage, with the sender passed to the base constructor. It is marked serializable, so
 * its four fields go with the message.
 */
using System;

namespace lornelix.UpdateEngine.DataService
{
    /// <summary>
    /// Message class to pass a NodeInformation message
    /// </summary>
    [System.Serializable()]
    public class NodeInformationMessage : UpdaterMessage
    {
        #region private data
        private string _NodeTag;
        private string _Information;
        private bool _Error;
        private bool _Remove;
        #endregion
        #region properties
        public string NodeTag { get { return _NodeTag; } set { _NodeTag = value; } }
        public string Information { get { return _Information; } set { _Information = value; } }
        public bool Error { get { return _Error; } set { _Error = value; } }
        public bool Remove { get { return _Remove; } set { _Remove = value; } }
        #endregion
        #region methods
        /// <summary>
        /// Stores all four values exactly as given, including null strings; the public setters can
        /// change them later.
        /// </summary>
        public NodeInformationMessage(object sender, string nodeTag, string information, bool error, bool remove)
            : base(sender)
        {
            _NodeTag = nodeTag;
            _Information = information;
            _Error = error;
            _Remove = remove;
        }
        #endregion
    }
}
