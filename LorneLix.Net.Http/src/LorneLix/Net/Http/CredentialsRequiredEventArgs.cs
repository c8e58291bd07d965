/*
 * Passes the current credentials and the WebException to handlers, which may set NewCredentials or
 * cancel through the Cancel flag inherited from CancelEventArgs.
 */
using System.ComponentModel;
using System.Net;

namespace LorneLix.Net.Http
{
    public class CredentialsRequiredEventArgs : CancelEventArgs
    {
        public CredentialsRequiredEventArgs(NetworkCredential credentials, WebException exception)
        {
            CurrentCredentials = credentials;
            Exception = exception;
        }
        public NetworkCredential CurrentCredentials { get; private set; }
		public NetworkCredential NewCredentials { get; set; }
        public WebException Exception { get; private set; }
    }
}
