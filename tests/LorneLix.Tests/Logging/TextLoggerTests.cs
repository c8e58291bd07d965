/*
 * Tests TextLogger's file writing, rollover and folder clean-up against the size limits from the
 * test configuration. The first test checks the header, the entry format with priority and thread
 * id, exception text, and that passing the per-file size limit starts a new file. The second test
 * fills a wiped log folder with three dated files and expects the logger to remove the two oldest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using lornelix.Utilities.Logging;
using Xunit;

namespace LorneLix.Tests.Logging
{
    /// <summary>
    /// The sizes come from the test assembly's app.config: MAX_LOGFILE_SIZE_BYTES 2000 and
    /// MAX_DIRECTORY_SIZE_BYTES 100000.
    /// </summary>
    [Collection("TextLogger")]
    public class TextLoggerTests
    {
        [Fact]
        public void WritesAHeaderAndItsEntriesAndRollsOverPastTheSizeLimit()
        {
            using (var logger = new TextLogger())
            {
                // PrintLogAndReturnFile gives the path of the file being written, used here to
                // tell files apart.
                var first = logger.PrintLogAndReturnFile();
                logger.LogMessage(new LogMessage("hello log", LogPriority.Warning));
                logger.LogMessage(new LogMessage(null, LogPriority.Error, new InvalidOperationException("bad\nthing")));

                var text = logger.CurrentLog();
                Assert.Contains("LOG FILE FOR", text);
                // Entries read priority, managed thread id and message, separated by " # ".
                Assert.Contains("Warning # " + Thread.CurrentThread.ManagedThreadId + " # hello log", text);
                // Replacing newlines with tabs lets one Contains match the exception type followed
                // by the first line of its message across the line break.
                Assert.Contains("System.InvalidOperationException\tbad", text.Replace("\n", "\t"));

                // Forty 100-character entries add over 4000 bytes, well past the 2000-byte file
                // limit, so a new file must start.
                for (var i = 0; i < 40; i++)
                    logger.LogMessage(new LogMessage(new string('x', 100), LogPriority.Information));

                Assert.NotEqual(first, logger.PrintLogAndReturnFile());
                Assert.Contains("LOG FILE FOR", logger.CurrentLog());
            }
        }

        [Fact]
        public void OldFilesAreDeletedWhenTheFolderGrowsPastItsLimit()
        {
            // The folder holds only this test process's logs: start it empty.
            if (Directory.Exists(TextLogger.LogFolder))
                Directory.Delete(TextLogger.LogFolder, true);
            Directory.CreateDirectory(TextLogger.LogFolder);
            var old = Enumerable.Range(0, 3).Select(i => Path.Combine(TextLogger.LogFolder, "old" + i + ".txt")).ToArray();
            for (var i = 0; i < old.Length; i++)
            {
                // Three files of 40000 bytes add up to 120000 bytes, above the 100000-byte folder
                // limit.
                File.WriteAllBytes(old[i], new byte[40000]);
                // Ages are 10, 9 and 8 days, so old0 is the oldest and old2 the newest.
                File.SetLastWriteTime(old[i], DateTime.Now.AddDays(i - 10));
            }

            using (var logger = new TextLogger())
            {
                logger.LogMessage(new LogMessage("start clean up", LogPriority.Information));
                // Clean-up may finish after LogMessage returns, so this polls for up to 100 times
                // 50 ms, stopping once old1 is gone.
                for (var i = 0; i < 100 && File.Exists(old[1]); i++)
                    Thread.Sleep(50);

                Assert.False(File.Exists(old[0]));
                Assert.False(File.Exists(old[1]));
                Assert.True(File.Exists(old[2]));
                Assert.True(File.Exists(logger.PrintLogAndReturnFile()));
            }
            // The file the logger keeps is removed here so it does not count against later runs.
            File.Delete(old[2]);
        }
    }
}
