using System;
using System.IO;
using System.Web.Services.Protocols;
using ICSharpCode.SharpZipLib.BZip2;

namespace LorneLix.Web.SoapExtensions
{
    /// <summary>
    /// Sends the messages of the web method it marks BZip2-compressed, and takes answers either way.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BZip2CompressionSoapExtensionAttribute : SoapExtensionAttribute
    {
        /// <summary>
        /// blockSize is BZip2's block size, 1 to 9 (times 100 kB); -1 takes the largest, 9.
        /// </summary>
        public BZip2CompressionSoapExtensionAttribute(int blockSize)
        {
            BlockSize = blockSize;
        }

        public int BlockSize { get; }

        public override Type ExtensionType => typeof(BZip2CompressionSoapExtension);

        public override int Priority { get; set; }
    }

    /// <summary>
    /// Compresses what is serialized on its way out; on the way in, a message that starts with the
    /// BZip2 signature ("BZh") is decompressed and any other is read as it came, so a plain SOAP fault
    /// still reads.
    /// </summary>
    public class BZip2CompressionSoapExtension : SoapExtension
    {
        private int _blockSize = 9;
        private Stream _wire;
        private MemoryStream _message;

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) =>
            ((BZip2CompressionSoapExtensionAttribute)attribute).BlockSize;

        public override object GetInitializer(Type serviceType) => -1;

        public override void Initialize(object initializer)
        {
            var blockSize = (int)initializer;
            _blockSize = blockSize < 1 || blockSize > 9 ? 9 : blockSize;
        }

        /// <summary>
        /// Called once for the outgoing and once for the incoming message: the serializer works on a
        /// buffer, and the wire stream gets the other form of it.
        /// </summary>
        public override Stream ChainStream(Stream stream)
        {
            _wire = stream;
            _message = new MemoryStream();
            return _message;
        }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    Compress(_message, _wire, _blockSize);
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    Decompress(_wire, _message);
                    _message.Position = 0;
                    break;
            }
        }

        public static void Compress(Stream message, Stream wire, int blockSize)
        {
            message.Position = 0;
            using (var compressed = new BZip2OutputStream(wire, blockSize) { IsStreamOwner = false })
            {
                message.CopyTo(compressed);
            }
            wire.Flush();
        }

        public static void Decompress(Stream wire, Stream message)
        {
            var received = new MemoryStream();
            wire.CopyTo(received);
            var bytes = received.GetBuffer();
            received.Position = 0;
            if (received.Length >= 3 && bytes[0] == 'B' && bytes[1] == 'Z' && bytes[2] == 'h')
            {
                using (var decompressed = new BZip2InputStream(received))
                {
                    decompressed.CopyTo(message);
                }
            }
            else
            {
                received.CopyTo(message);
            }
        }
    }
}
