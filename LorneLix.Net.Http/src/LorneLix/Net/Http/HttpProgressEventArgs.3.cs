/*
 * Immutable progress snapshot: HttpEngine.GetUri creates one after each buffer write, carrying the
 * running byte count and the response's ContentLength.
 */
using System;

namespace LorneLix.Net.Http
{
    public class HttpProgressEventArgs : EventArgs
    {
        private long _BytesTransferred;
        private long _TotalBytesToTransfer;

        public HttpProgressEventArgs(long bytesTransferred, long totalBytesToTransfer)
        {
            this._BytesTransferred = bytesTransferred;
            this._TotalBytesToTransfer = totalBytesToTransfer;
        }

        public long BytesTransferred
        {
            get
            {
                return _BytesTransferred;
            }
        }
        /// <summary>
        /// Comes straight from ContentLength, so it is -1 when the length is unknown.
        /// </summary>
        public long TotalBytesToTransfer
        {
            get
            {
                return _TotalBytesToTransfer;
            }
        }

    }
}
