/*
 * Checks that Logging.SetupLogging writes a fixed session header at the top of its log file,
 * before the first entry. The check runs once for a plain log file and once for a gzip-compressed
 * one.
 */
using System.IO;
using System.IO.Compression;
using DesktopLogging = LorneLix.Desktop.Logging;
using Serilog;
using Xunit;

namespace LorneLix.Tests.Desktop
{
    public class LoggingTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetupLoggingWritesTheSessionHeaderAtTheTopOfItsLogFile(bool compress)
        {
            // A separate product name for each case keeps the two log files apart, and the cleanup
            // deletes only this case's files.
            var product = compress ? "LoggingTestCompressed" : "LoggingTestPlain";
            try
            {
                DesktopLogging.SetupLogging(product, "1.2.3", compress);
                Log.Information("after the header");
                // The logger is closed before the file is read, so every entry has been written
                // out.
                Log.CloseAndFlush();
                var file = DesktopLogging.CurrentLogFile;

                Assert.Equal(DesktopLogging.GetLogsDirectory(), Path.GetDirectoryName(file));
                // Only the compressed case ends in ".gz".
                Assert.Equal(compress, file.EndsWith(".gz"));
                Stream stream = File.OpenRead(file);
                if (compress)
                    stream = new GZipStream(stream, CompressionMode.Decompress);
                using (var reader = new StreamReader(stream))
                {
                    Assert.Equal("************************************", reader.ReadLine());
                    Assert.Equal("LOG FILE FOR " + product, reader.ReadLine());
                    // The third header line is not checked.
                    reader.ReadLine();
                    Assert.Equal("ApplicationVersionInfo: Running " + product + " v1.2.3", reader.ReadLine());
                    Assert.Contains("after the header", reader.ReadToEnd());
                }
            }
            finally
            {
                // Deletes every log file of this product, whether the asserts passed or not.
                foreach (var file in Directory.GetFiles(DesktopLogging.GetLogsDirectory(), product + "_*"))
                    File.Delete(file);
            }
        }
    }
}
