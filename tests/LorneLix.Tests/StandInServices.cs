using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using StandIn.Services;

namespace LorneLix.Tests
{
    /// <summary>
    /// Starts the stand-in services (stubs/Services) once, in-process on a free loopback port, and points the
    /// licence service setting of this test run at them.
    /// </summary>
    internal static class StandInServices
    {
        private static readonly Lazy<StandInServer> server = new Lazy<StandInServer>(Start);

        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "LorneLixStandIn" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Mono reads appSettings once per AppDomain, so tests of the configuration URL give it to a new AppDomain.
        /// </summary>
        public static string ConfigurationUrl { get; private set; }

        public static void EnsureStarted() => _ = server.Value;

        private static StandInServer Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Directory.CreateDirectory(ConfigFolder);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(ConfigFolder, true);
            var licence = new LicenceService();
            var configuration = new ConfigurationService(ConfigFolder);
            var started = new StandInServer(port);
            started.Add(licence);
            started.Add(configuration);
            started.Start();

            LorneLix.Licence.Properties.Settings.Default["Licence_com_lornelix_www_InstalledSoftwareLicensing_v2"] = started.UrlOf(licence);
            ConfigurationUrl = started.UrlOf(configuration);
            return started;
        }
    }
}
