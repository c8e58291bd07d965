/*
 * Tests the service side of the updater. Creating an UpdaterService publishes an
 * UpdateEngineController over .NET Remoting at the configured location, and the window's private
 * Connect and Disconnect attach to and release that remote engine. Calling OnStart through
 * reflection checks that a refused licence surfaces as a LicenceException, sets the exit code and
 * writes to the gzip log. A second test checks that InitialiseHttpEngine takes proxy settings from
 * the proxy file. Log.Logger, the proxy file and HttpEngine's SettingsChanged delegate are
 * restored in finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Remoting;
using lornelix.Services.UpdateEngine;
using lornelix.UpdateEngine;
using LorneLix.Licence;
using LorneLix.Net.Http;
using LorneLix.Tests.Http;
using Serilog;
using Xunit;
using static LorneLix.Tests.Programs.Ui;
using Settings = LorneLix.Services.UpdateEngine.Properties.Settings;

namespace LorneLix.Tests.Programs
{
    [Collection("Programs")]
    public class UpdaterServiceTests : HttpEngineTestBase
    {
        [Fact]
        public void TheServicePublishesItsControllerThenTheLicenceRefusesItAndItStops()
        {
            // The logger is kept so that a logger configured during the test is replaced
            // afterwards.
            var logger = Log.Logger;
            var service = new UpdaterService();
            try
            {
                // Activator.GetObject returns a remoting proxy to the published controller.
                // Started is false because OnStart has not yet run.
                var client = (UpdateEngineController)Activator.GetObject(typeof(UpdateEngineController), Settings.Default.ServiceRemotingLocation);
                Assert.False(client.Started);

                // The window's side of the service mode: Connect subscribes to the published engine, Disconnect leaves it.
                using (var gui = new UpdaterGUI((key, value) => { }))
                {
                    Call(gui, "Connect");
                    // IsTransparentProxy shows that the window holds the remote engine, not a
                    // local controller.
                    Assert.True(gui.Connected && RemotingServices.IsTransparentProxy(Get<UpdateEngineController>(gui, "_UpdateEngine")));
                    Call(gui, "Disconnect");
                    Assert.False(gui.Connected);
                    Assert.Null(Get<UpdateEngineController>(gui, "_UpdateEngine"));
                }

                // OnStart is protected and is invoked by reflection, so its exception arrives
                // wrapped in TargetInvocationException; the licence failure is the inner
                // exception.
                var refused = Assert.Throws<TargetInvocationException>(() => Call(service, "OnStart", new object[] { new string[0] }));
                Assert.IsType<LicenceException>(refused.InnerException);
                Assert.Equal(1359, service.ExitCode);
                // The current log file is gzip-compressed, so it is read through a decompressing
                // stream.
                using (var log = new GZipStream(File.OpenRead(LorneLix.Desktop.Logging.CurrentLogFile), CompressionMode.Decompress))
                {
                    Assert.Contains("Service could not be started", new StreamReader(log).ReadToEnd());
                }
            }
            finally
            {
                service.Dispose();
                Log.Logger = logger;
            }
        }

        [Fact]
        public void InitialiseHttpEngineLoadsProxyXml()
        {
            var proxyFile = Startup.ProxyConfigurationFile;
            var kept = File.Exists(proxyFile) ? File.ReadAllText(proxyFile) : null;
            var changed = typeof(HttpEngine).GetField("SettingsChanged", BindingFlags.NonPublic | BindingFlags.Static);
            var handlers = changed.GetValue(null);
            try
            {
                // A custom proxy is written to the file and the in-memory settings are then reset
                // to no proxy. The asserts can only pass if InitialiseHttpEngine reads the file.
                Apply(new lornelix.Net.Http.HttpEngineSettings { UseSystemSettings = false, UseCustomProxy = true, CustomProxy = new System.Net.WebProxy("http://proxy.example:3128") });
                HttpEngine.WriteSettingsFile(proxyFile);
                Apply(NoProxy());

                // Null is passed where the window test passes its main window.
                Startup.InitialiseHttpEngine(null);

                Assert.True(HttpEngine.Settings.UseCustomProxy);
                Assert.Equal(new Uri("http://proxy.example:3128"), HttpEngine.Settings.CustomProxy.Address);
            }
            finally
            {
                changed.SetValue(null, handlers);
                File.Delete(proxyFile);
                if (kept != null) File.WriteAllText(proxyFile, kept);
            }
        }
    }
}
