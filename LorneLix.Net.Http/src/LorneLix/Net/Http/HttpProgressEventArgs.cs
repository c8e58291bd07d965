/*
 * Carries a running byte count and the expected total for progress callbacks; GetUri creates one
 * after each chunk, and the total is -1 when the server sent no length.
 */
using System;

namespace LorneLix.Net.Http
{
    public class HttpProgressEventArgs : EventArgs
    {
        private long _TotalBytesToTransfer;

        public long TotalBytesToTransfer
        {
            get { return _TotalBytesToTransfer; }
        }
        private long _BytesTransferred;

        public long BytesTransferred
        {
            get { return _BytesTransferred; }
        }

        public HttpProgressEventArgs(long bytesTransferred, long totalBytesToTransfer)
        {
            _BytesTransferred = bytesTransferred;
            _TotalBytesToTransfer = totalBytesToTransfer;
        }
    }
}
