/*
 * Checks the data service downloader rules without a running service: request throttling, saved
 * positions, alias handling, host id merging, file ordering and the updater tab's node tree. Each
 * Downloader is built on this test's temp folder, so a second downloader in the same test reads
 * the state the first one left there. Several checks depend on that carry-over. The tab test calls
 * the private cleanup tick and reads the private removal schedule through reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using lornelix.UpdateEngine.DataService;
using lornelix.UpdateEngine.DataService.DataServiceReference;
using lornelix.UpdateEngine.DataService.Processes.Downloaders;
using Xunit;

namespace LorneLix.Tests.DataService
{
    public class DataServiceRulesTests : IDisposable
    {
        /// <summary>
        /// These addresses are only compared as keys; nothing in this file connects to them.
        /// </summary>
        private const string A = "http://a.example/DataService.asmx";
        private const string B = "http://b.example/DataService.asmx";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dsr-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Every downloader uses file type "Prices" with a result limit of 7, keeps its state in
        /// the test folder and downloads into a subfolder.
        /// </summary>
        private Downloader NewDownloader(TimeSpan checkNextServer, TimeSpan minimumCheckDelay) =>
            new Downloader("Prices", 7, checkNextServer, minimumCheckDelay, _folder, Path.Combine(_folder, "downloads"));

        /// <summary>
        /// Pairs each server URL with the set of aliases it also answers for.
        /// </summary>
        private static List<(string Uri, HashSet<string> AltUrls)> Urls(params (string, string[])[] servers) =>
            servers.Select(s => (s.Item1, new HashSet<string>(s.Item2))).ToList();

        [Fact]
        public void IndexRequestsAreThrottledPerServerAndCarryTheSavedPositionAndTheLimit()
        {
            using (var downloader = NewDownloader(TimeSpan.FromHours(1), TimeSpan.FromMinutes(1)))
            {
                downloader.UpdateDataServiceUrls(Urls((A, new string[0]), (B, new string[0])));
                // The first request for A carries the type, no saved position and the limit 7. A
                // second request for A within the one-minute minimum delay returns null, while B
                // is timed on its own and still gets one.
                var first = downloader.GetIndexRequest(A);
                Assert.Equal(("Prices", null, 7), (first.DataFileTypeId, first.LastOrderIdentifier, first.ResultLimiter));
                Assert.Null(downloader.GetIndexRequest(A));
                Assert.NotNull(downloader.GetIndexRequest(B));

                // A position only moves forward, and raises the servers after it to the same point.
                downloader.State.SetDataserviceState(A, "2024050112000000");
                // This value is lower than the one A already holds, so A's position does not
                // change. B then takes its own, higher value.
                downloader.State.SetDataserviceState(A, "2024010100000000");
                downloader.State.SetDataserviceState(B, "2024060100000000");
                Assert.Equal(new[] { "2024050112000000", "2024060100000000" }, downloader.State.LastGoodIdentifiers.Select(s => s.Value));
                // With a one-hour interval for checking the next server, A is not due yet.
                Assert.False(downloader.NeedsToCheckNextServer(A));
                downloader.UpdateDataServiceUrls(Urls((A, new string[0]), (B, new string[0])));
            }
            using (var downloader = NewDownloader(TimeSpan.Zero, TimeSpan.Zero))
            {
                // The new downloader reads B's position from the saved state. Server C was never
                // seen, so its request carries no position.
                Assert.Equal("2024060100000000", downloader.GetIndexRequest(B).LastOrderIdentifier);
                Assert.Null(downloader.GetIndexRequest("http://c.example/DataService.asmx").LastOrderIdentifier);
                Assert.False(downloader.NeedsToCheckNextServer(A));
            }
        }

        [Fact]
        public void FilesPendingUnderAnAliasAreVerifiedAtTheServersAddressUpToTheLimit()
        {
            const string alias = "http://old.example/DataService.asmx";
            // Builds a pending-download state by hand: one web service at the alias, one file
            // type, one host on port 8080 and two files. It is saved as Prices.xml, the name the
            // downloader loads for "Prices".
            var state = new DownloaderState("Prices");
            var set = state.PendingDownloadFileCollection;
            var service = set.WebService.NewWebServiceRow();
            service.Url = alias;
            set.WebService.AddWebServiceRow(service);
            var type = set.DataFileType.NewDataFileTypeRow();
            type.WebServiceRow = service;
            type.FileType = "Prices";
            set.DataFileType.AddDataFileTypeRow(type);
            var host = set.Host.NewHostRow();
            host.DataFileTypeRow = type;
            host.Scheme = "http";
            host.Address = "files.example";
            host.Port = 8080;
            host.Path = "/Prices/";
            set.Host.AddHostRow(host);
            foreach (var time in new[] { "2024050109000000", "2024050112000000" })
            {
                var file = set.Files.NewFilesRow();
                file.HostRow = host;
                file.Name = "Prices_" + time + ".xml";
                file.OrderIdentifier = time;
                file.ContentIdentifier = "";
                file.Size = 1;
                file.TicksOffsetFromUtc = 0;
                set.Files.AddFilesRow(file);
            }
            Directory.CreateDirectory(_folder);
            DownloaderState.SaveState(Path.Combine(_folder, "Prices.xml"), state);

            using (var downloader = NewDownloader(TimeSpan.Zero, TimeSpan.Zero))
            {
                // Registering A with the alias leaves the pending Files table empty and makes A
                // due for checking.
                downloader.UpdateDataServiceUrls(Urls((A, new[] { alias })));
                Assert.Empty(downloader.State.PendingDownloadFileCollection.Files);
                Assert.True(downloader.NeedsToCheckNextServer(A));
                // Verification requests are addressed to A, not the alias. A limit of 1 returns
                // only the file with the lower order identifier, a limit of 5 returns both, and
                // the alias itself gets none.
                var verify = downloader.GetVerifyRequest(A, 1);
                Assert.Equal(A, verify.WebService.Single().Url);
                Assert.Equal("Prices_2024050109000000.xml", verify.Files.Single().Name);
                Assert.Equal(2, downloader.GetVerifyRequest(A, 5).Files.Count);
                Assert.Equal(0, downloader.GetVerifyRequest(alias, 5).Files.Count);
            }

            // Pending hosts keep their ids; a new index's host that clashes with one gets an id no host has.
            using (var downloader = NewDownloader(TimeSpan.Zero, TimeSpan.Zero))
            {
                // Adds the first set's host, id 0 files.example, to the pending state.
                downloader.DownloadFiles(A, set);
                var next = (DataFileSet)set.Copy();
                // In the copy, the host with id 0 now says other.example, and a third host with id
                // 1 is added.
                next.Host.Single().Address = "other.example";
                var third = next.Host.NewHostRow();
                third.DataFileTypeRow = next.DataFileType.Single();
                (third.Host_Id, third.Scheme, third.Address, third.Port, third.Path) = (1, "http", "third.example", 80, "/");
                next.Host.AddHostRow(third);
                downloader.DownloadFiles(A, next);
                var pending = downloader.State.PendingDownloadFileCollection;
                // Worked case: other.example arrived with id 0, which files.example already holds,
                // so it gets 2. third.example's id 1 was free and is kept, and each set's two
                // files stay on their own host.
                Assert.Equal(new[] { "0 files.example", "1 third.example", "2 other.example" }, pending.Host.Select(h => h.Host_Id + " " + h.Address).OrderBy(h => h));
                Assert.Equal(new[] { "files.example", "files.example", "other.example", "other.example" }, pending.Files.Select(f => f.HostRow.Address).OrderBy(a => a));
            }
        }

        [Fact]
        public void FileTimesAreReadFromTheNameAndTheNewestFileIsTakenFirst()
        {
            // Prefix and time come from the file name alone, with the prefix ending at the
            // underscore. A name without a time gives -1.
            var file = new DataServiceFile(Path.Combine("/data/2023050100000000", "Prices_2024050112000000.xml"));
            Assert.Equal(("Prices_", 2024050112000000L, "Prices_2024050112000000.xml"), (file.FilePrefix, file.FileTime, file.FileName));
            Assert.Equal(-1, new DataServiceFile("/data/2023050100000000/readme.txt").FileTime);

            var files = new DataServiceFileConcurrentCollection();
            // A null entry is accepted as well. TryTake returns files from the highest FileTime
            // down, and the null entry comes last.
            foreach (var name in new[] { "P_2024050112000000.xml", null, "P_2024050115000000.xml", "P_2024050109000000.xml" })
                files.TryAdd(name == null ? null : new DataServiceFile(name));
            var taken = new List<string>();
            while (files.TryTake(out var next))
                taken.Add(next?.FileName);
            Assert.Equal(new[] { "P_2024050115000000.xml", "P_2024050112000000.xml", "P_2024050109000000.xml", null }, taken);
        }

        [Fact]
        public void TagsAreJoinedWithColonsAndARemovedNodeGoesAfterItsRetentionTime()
        {
            using (var tab = new DataServiceUpdater_Interface())
            {
                // Tag parts are joined with ':' and empty parts are dropped. A part that contains
                // ':' throws, and so does a tag ending in ':' passed to SetNodeInformation.
                Assert.Equal("a:b:c", tab.BuildNodeTag(new[] { "a", "b", "c" }));
                Assert.Equal("a", tab.BuildNodeTag(new[] { "a", "" }));
                Assert.Throws<ArgumentOutOfRangeException>(() => tab.BuildNodeTag(new[] { "a:b" }));
                Assert.Throws<ArgumentOutOfRangeException>(() => tab.SetNodeInformation("a:", "x"));

                // Creates one node per tag prefix (a, a:b, a:b:c), each keyed by its prefix, with
                // the text shown as "tag (information)".
                tab.SetNodeInformation("a:b:c", "loaded");
                var tree = (TreeView)tab.Controls.Find("files_TreeView", true)[0];
                Assert.Equal("a:b:c (loaded)", tree.Nodes["a"].Nodes["a:b"].Nodes["a:b:c"].Text);

                // RemoveNode only schedules the removal, so a tick straight after it leaves the
                // node in place.
                tab.RemoveNode("a:b:c");
                var tick = typeof(DataServiceUpdater_Interface).GetMethod("cleanUp_Timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
                tick.Invoke(tab, new object[] { null, EventArgs.Empty });
                Assert.NotNull(tree.Nodes["a"].Nodes["a:b"].Nodes["a:b:c"]);

                // The schedule maps each tag to a time string in invariant culture. Backdating it
                // by 31 minutes lets the next tick remove both the node and the entry.
                var scheduled = (StringDictionary)typeof(DataServiceUpdater_Interface).GetField("nodesToRemove", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tab);
                scheduled["a:b:c"] = DateTime.Now.AddMinutes(-31).ToString(CultureInfo.InvariantCulture);
                tick.Invoke(tab, new object[] { null, EventArgs.Empty });
                Assert.Empty(tree.Nodes["a"].Nodes["a:b"].Nodes);
                Assert.Equal(0, scheduled.Count);
            }
        }

        public void Dispose()
        {
            // An IOException while deleting is ignored, so a file still held open does not fail
            // the teardown.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
