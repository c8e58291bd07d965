// Stand-in for the Serilog.Sinks.File.Header package (not served by NuGet): file lifecycle hooks
// that write a header at the start of each log file.
using System;
using System.IO;
using System.Text;

namespace Serilog.Sinks.File.Header
{
    public class HeaderWriter : FileLifecycleHooks
    {
        private readonly Func<string> _header;
        private readonly bool _alwaysWriteHeader;

        /// <param name="header">Read each time a file is opened.</param>
        /// <param name="alwaysWriteHeader">Write the header also into a file that already holds data.</param>
        public HeaderWriter(Func<string> header, bool alwaysWriteHeader = false)
        {
            _header = header;
            _alwaysWriteHeader = alwaysWriteHeader;
        }

        public override Stream OnFileOpened(Stream underlyingStream, Encoding encoding)
        {
            if (_alwaysWriteHeader || !underlyingStream.CanSeek || underlyingStream.Length == 0)
            {
                using (var writer = new StreamWriter(underlyingStream, encoding ?? new UTF8Encoding(false), 1024, true))
                {
                    writer.WriteLine(_header());
                }
            }
            return underlyingStream;
        }
    }
}
