/*
 * Base setup for end-to-end data service tests. Construction copies SampleData into the test
 * folder and serves it on a free loopback port. It also creates a database with version scripts up
 * to 2, writes settings naming it as active, and points the updater's Settings.Default at the
 * server, the database and per-test folders. Tests build an updater with NewUpdater, run it with
 * Start, poll with WaitFor, then compare Rows and the tab's nodes with SampleRows and SampleFiles.
 * Dispose stops the server, reloads the saved settings to drop the overrides set here, then runs
 * the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using lornelix.UpdateEngine;
using lornelix.UpdateEngine.DataService;
using LorneLix.Data.DatabaseAccess;
using LorneLix.Licence;
using LorneLix.Tests.DataAccess;
using StandIn.Services;
using Xunit;
using Settings = lornelix.UpdateEngine.DataService.Properties.Settings;

namespace LorneLix.Tests.DataService
{
    /// <summary>
    /// A data service stand-in on a free loopback port over a copy of stubs/Services/SampleData, a SQLite
    /// database behind the Oracle stand-in, and the updater's settings pointing at both and at folders of
    /// this test.
    /// </summary>
    public abstract class DataServiceTestBase : DataAccessTestBase
    {
        protected readonly string Data;
        protected readonly StandIn.Services.DataService Service;
        protected readonly string ServiceUrl;
        protected readonly string DatabaseConnection;
        private readonly StandInServer _server;

        protected DataServiceTestBase()
        {
            Data = Path.Combine(Folder, "data");
            // Works on a copy, so files added with AddFile never change the shared sample folder.
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData"), Data);
            Service = new StandIn.Services.DataService(Data);
            _server = new StandInServer(FreePort());
            _server.Add(Service);
            _server.Start();
            ServiceUrl = _server.UrlOf(Service);

            // The active connection string "db" points at a database whose version scripts up to 2
            // are installed.
            DatabaseConnection = Database("db", 2);
            WriteSettings("Ok", "db", ("db", DatabaseConnection));
            Set("DataServiceUrls", ServiceUrl);
            Set("DataFileTypes", "Prices=10;Rates=10");
            Set("StateFolder", Path.Combine(Folder, "state"));
            Set("DownloadFolder", Path.Combine(Folder, "downloads"));
            Set("FailedFolder", Path.Combine(Folder, "failed"));
            Set("DataAccessConfigFile", Config.FullName);
            Set("DataAccessSettingsFile", SettingsFile.FullName);
            // One-second passes and no minimum check delay let the updater go through several
            // passes within a test.
            Set("PassInterval", TimeSpan.FromSeconds(1));
            Set("MinimumCheckDelay", TimeSpan.Zero);
        }

        /// <summary>
        /// Writes into the shared Settings.Default; nothing is saved, and Dispose reloads the
        /// stored values.
        /// </summary>
        protected static void Set(string name, object value) => Settings.Default[name] = value;

        /// <summary>
        /// Binding to port 0 makes the system choose a free port, which is read back and released
        /// for the server.
        /// </summary>
        protected static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Copies the files and then each subfolder, recursing to any depth.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        protected static readonly ILicence Licence = new TestLicence();

        protected DataServiceUpdater NewUpdater() => new DataServiceUpdater(Licence, (key, value) => Session[key] = value);

        protected UpdateEngineController Start(DataServiceUpdater updater, DataServiceUpdater_Interface tab)
        {
            var controller = new UpdateEngineController();
            // Each run gets a unique name. The tab, when given, subscribes to the updater after
            // the controller has started it.
            controller.Start(updater, "DataServiceTest" + Guid.NewGuid().ToString("N"), null);
            tab?.AddSubscribtion(updater);
            return controller;
        }

        /// <summary>
        /// The rows of the DataItems table, as "Id=Value".
        /// </summary>
        protected string[] Rows()
        {
            var table = new DataTable();
            DataAccessManager.ReadData("DataItems", table, null, true, true);
            // Rows come back sorted ordinally, for example "prices/apples=1.10" before
            // "rates/deposit=4.35", so they compare directly with SampleRows.
            return table.Rows.Cast<DataRow>().Select(r => r["Id"] + "=" + r["Value"]).OrderBy(v => v, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Waits, pumping the tab's messages, until the condition holds.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 50 ms and runs Application.DoEvents between checks, so updates posted to
            // the tab are handled. After the given number of seconds it fails with "Timed out".
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Timed out");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        protected static TreeNode Node(DataServiceUpdater_Interface tab, string tag) =>
            ((TreeView)tab.Controls.Find("files_TreeView", true)[0]).Nodes.Find(tag, true).FirstOrDefault();

        /// <summary>
        /// Writes Type_time.xml into the type's subfolder, which must already exist, with one
        /// DataItems element per item and a fixed Updated value.
        /// </summary>
        protected static void AddFile(string folder, string fileType, string time, params (string id, string value)[] items) =>
            File.WriteAllText(Path.Combine(folder, fileType, fileType + "_" + time + ".xml"),
                $"<{fileType}>" + string.Concat(items.Select(i => $"<DataItems><Id>{i.id}</Id><Value>{i.value}</Value><Updated>2024-06-01T00:00:00</Updated></DataItems>")) + $"</{fileType}>");

        /// <summary>
        /// Listed in the same ordinal order that Rows returns.
        /// </summary>
        public static readonly string[] SampleRows =
        {
            "prices/apples=1.10", "prices/cherries=6.25", "prices/grapes=4.80", "prices/pears=2.05", "prices/plums=3.40", "rates/deposit=4.35", "rates/loan=6.90"
        };

        /// <summary>
        /// Each entry has the colon-joined form that BuildNodeTag gives, file type then file name.
        /// </summary>
        public static readonly string[] SampleFiles =
        {
            "Prices:Prices_2024050109000000.xml", "Prices:Prices_2024050112000000.xml", "Prices:Prices_2024050115000000.xml",
            "Rates:Rates_2024050110000000.xml", "Rates:Rates_2024050210000000.xml"
        };

        public override void Dispose()
        {
            // The server is stopped first, then the settings are reloaded, and the base cleanup
            // clears the manager and deletes the folder.
            _server.Dispose();
            Settings.Default.Reload();
            base.Dispose();
        }

        private class TestLicence : ILicence
        {
            /// <summary>
            /// The expiry date is always the day after the current date.
            /// </summary>
            public DateTime ExpiryDate => DateTime.Today.AddDays(1);
            public long LicenceId => 4242;
            public string LicenceName => "Test";
            public string Product => "Test";
            public string ProductGroup => "Test";
            public string RegisteredTo => "Test";
            public string ProgramName => "Test";
            public string ProgramVersion => "1.0";
        }
    }
}
