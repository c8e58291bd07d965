// Stand-in for the Serilog.Sinks.File.GZip package (not served by NuGet): file lifecycle hooks
// that write each log file through a GZip stream.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Serilog.Sinks.File.GZip
{
    public class GZipHooks : FileLifecycleHooks
    {
        private readonly CompressionLevel _compressionLevel;
        private readonly int _bufferSize;

        public GZipHooks(CompressionLevel compressionLevel = CompressionLevel.Fastest, int bufferSize = 32 * 1024)
        {
            _compressionLevel = compressionLevel;
            _bufferSize = bufferSize;
        }

        public override Stream OnFileOpened(Stream underlyingStream, Encoding encoding)
        {
            return new BufferedStream(new GZipStream(underlyingStream, _compressionLevel, false), _bufferSize);
        }
    }
}
