/*
 * Runs the data service updater end to end through the helpers of DataServiceTestBase. Each test
 * starts an updater, sometimes with a DataServiceUpdater_Interface tab. It polls with WaitFor
 * until the tab's nodes or the rows reach an expected state, then asserts and stops the
 * controller. The cases are a full download-and-load run, a restart after new files appear, a file
 * that fails to load beside an unreachable server, and a stop in the middle of a download. A
 * second Start in the same test works against the rows, folders and Service object the first run
 * left behind.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using lornelix.UpdateEngine.DataService;
using Xunit;

namespace LorneLix.Tests.DataService
{
    /// <summary>
    /// Puts the class in the DataAccessManager xUnit collection, so its tests never run in parallel
    /// with other tests in that collection.
    /// </summary>
    [Collection("DataAccessManager")]
    public class DataServiceUpdaterTests : DataServiceTestBase
    {
        [Fact]
        public void ARunDownloadsTheFilesLoadsThemAndReportsToTheTab()
        {
            using (var tab = new DataServiceUpdater_Interface())
            {
                var updater = NewUpdater();
                using (var controller = Start(updater, tab))
                {
                    // Node returns null until the tab has a node for that file, so the
                    // null-conditional with "== true" reads a missing node as not loaded yet
                    // rather than failing.
                    WaitFor(() => SampleFiles.All(f => Node(tab, f)?.Text.Contains("Loaded") == true));
                    Assert.Equal(SampleRows, Rows());
                    // Node keys are either the group name alone or "group:file name"; each file
                    // node reports the row count of that one file.
                    Assert.Contains("Loaded 2 rows", Node(tab, "Prices:Prices_2024050109000000.xml").Text);
                    Assert.Contains("checked at", Node(tab, "Prices").Text);
                    Assert.NotEmpty(tab.Controls.Find("status_Label", true)[0].Text);
                    Assert.Equal(4242, Service.LastLicenceId);
                    // Once loaded, a file must not stay in its group's download folder.
                    Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "downloads", "Prices")));
                    controller.Stop();
                }
                // By this point the controller has been stopped and disposed, and the updater it
                // was given has to be disposed with it.
                Assert.True(updater.IsDisposed);
            }
        }

        [Fact]
        public void ARestartResumesFromTheSavedStateAndANewFileIsFetchedOnTheNextPass()
        {
            using (var controller = Start(NewUpdater(), null))
            {
                // The first run must load every sample file before a new file is added, so that
                // the new file can only arrive on a later pass.
                WaitFor(() => Rows().Length == SampleRows.Length);
                AddFile(Data, "Prices", "2024060100000000", ("prices/kiwis", "0.90"));
                WaitFor(() => Rows().Contains("prices/kiwis=0.90"));
                controller.Stop();
            }

            // From here on, a row that comes back was downloaded again.
            Scalar(DatabaseConnection, "DELETE FROM DataItems");
            // This file is added while nothing is running, so only the restarted updater can find
            // it.
            AddFile(Data, "Rates", "2024060100000000", ("rates/savings", "3.10"));
            using (var tab = new DataServiceUpdater_Interface())
            using (var controller = Start(NewUpdater(), tab))
            {
                // The restarted run must both load the new Rates file and report that Prices has
                // no new files.
                WaitFor(() => Node(tab, "Rates:Rates_2024060100000000.xml")?.Text.Contains("Loaded") == true
                              && Node(tab, "Prices")?.Text.Contains(": 0 new files") == true);
                // This pause gives any re-download of Prices files time to show up in the rows
                // before the check below.
                Thread.Sleep(1500);
                // Only the new Rates row may come back; a Prices row here would mean that files
                // fetched before the restart were downloaded again.
                Assert.Equal(new[] { "rates/savings=3.10" }, Rows());
                controller.Stop();
            }
        }

        [Fact]
        public void AFileThatFailsToLoadIsMovedToTheFailedFolderAndAnUnreachableServerIsPassedOver()
        {
            // The first URL points at a free loopback port with nothing listening on it, so the
            // updater has to pass over that server and use ServiceUrl.
            Set("DataServiceUrls", $"http://127.0.0.1:{FreePort()}/DataService.asmx;{ServiceUrl}");
            // The Updated element is not a date, so this file downloads but fails to load.
            File.WriteAllText(Path.Combine(Data, "Rates", "Rates_2024050300000000.xml"),
                "<Rates><DataItems><Id>rates/bad</Id><Updated>not a date</Updated></DataItems></Rates>");
            var updater = NewUpdater();
            using (var tab = new DataServiceUpdater_Interface())
            using (var controller = Start(updater, tab))
            {
                WaitFor(() => SampleFiles.All(f => Node(tab, f)?.Text.Contains("Loaded") == true)
                              && Node(tab, "Rates:Rates_2024050300000000.xml")?.Text.Contains("Failed to load") == true);
                // A file that failed to load is shown in red.
                Assert.Equal(Color.Red, Node(tab, "Rates:Rates_2024050300000000.xml").ForeColor);
                Assert.True(File.Exists(Path.Combine(Folder, "failed", "Rates_2024050300000000.xml")));
                // The failed file is moved out of the download folder rather than left there to be
                // retried.
                Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "downloads", "Rates")));
                // The bad file adds no rows, and the good files still load in full.
                Assert.Equal(SampleRows, Rows());
                // The unreachable server is recorded as a WebException in the updater's Errors
                // while the run goes on.
                Assert.Contains(updater.Errors, e => e.Error is WebException);
                controller.Stop();
            }
        }

        [Fact]
        public void StopWhileDownloadingEndsCleanlyAndTheNextStartFetchesTheRest()
        {
            // The 400 ms delay keeps a file in the Downloading state long enough for Stop to catch
            // it.
            Service.FileDelay = TimeSpan.FromMilliseconds(400);
            var updater = NewUpdater();
            using (var tab = new DataServiceUpdater_Interface())
            using (var controller = Start(updater, tab))
            {
                WaitFor(() => Node(tab, "Prices:Prices_2024050115000000.xml")?.Text.Contains("Downloading") == true);
                var stopping = Stopwatch.StartNew();
                controller.Stop();
                // Stop must not wait for the slow downloads to finish; five seconds is the upper
                // limit.
                Assert.True(stopping.Elapsed < TimeSpan.FromSeconds(5), stopping.Elapsed.ToString());
                Assert.True(updater.IsDisposed);
            }
            // Fewer rows than the full sample shows that the stop really cut the run short.
            Assert.True(Rows().Length < SampleRows.Length);
            // A stopped download leaves no partial file in the Holding folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "downloads", "Prices", "Holding")));

            Service.FileDelay = TimeSpan.Zero;
            using (var controller = Start(NewUpdater(), null))
            {
                WaitFor(() => Rows().Length == SampleRows.Length);
                controller.Stop();
            }
            // An exact match after the second run means the rest was fetched and nothing loaded
            // before the stop was loaded twice.
            Assert.Equal(SampleRows, Rows());
        }
    }
}
