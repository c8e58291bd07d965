/*
 * Starts the updater UI process. Main sets up logging and times the whole run, registers a local
 * TCP remoting channel, builds the main window and hands it to the HTTP engine, then runs the
 * message loop. Exceptions from startup or from the loop are logged and not rethrown.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using LorneLix.Desktop;
using Serilog;
using SerilogTimings.Extensions;

namespace lornelix.Services.UpdateEngine
{
	internal class Program
	{
		private static ILogger _logger;
		/// <summary>
		/// Created before Startup.InitialiseHttpEngine receives it, so the engine has the window
		/// before the message loop starts.
		/// </summary>
		private static UpdaterGUI MainInterface;

		[STAThread]
		public static void Main()
		{
			// Ensure we always have logging setup before trying to do any work.
			using var _ = Logging.SetupLogging(Application.ProductName, Application.ProductVersion, LorneLix.Services.UpdateEngine.Properties.Settings.Default.CompressLogFiles, loggerConfig => loggerConfig.MinimumLevel.Verbose());
			_logger = Log.ForContext<Startup>();

			try
			{
				// The timed block covers the whole UI lifetime, so the logged duration covers
				// startup through window close.
				using (_logger.TimeOperation("{ProductName} v{Version} (args: {CommandLine})", Application.ProductName, Application.ProductVersion, Environment.CommandLine))
				{
					_logger.Information("Starting {Product} UI", Application.ProductName);
					try
					{
						SetupRemoting();
						MainInterface = new UpdaterGUI(Logging.SessionLogger.AddLogFileHeader);

						Startup.InitialiseHttpEngine(MainInterface);

						_logger.Information("Showing interface");
						Application.Run(MainInterface);
						_logger.Information("Application run finished");
					}
					catch (Exception ex)
					{
						_logger.Error(ex, "Unexpected Error");
					}
				}
			}
			finally
			{
				_logger.Information("Finished");
			}
		}

		protected static void SetupRemoting()
		{
			_logger.Verbose("Setting up remoting");
			BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
			serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

			IDictionary props = new Hashtable();
			// Port 0 lets the system choose a free port, and rejectRemoteRequests limits the
			// channel to connections from the local machine.
			props["port"] = 0;
			props["rejectRemoteRequests"] = true;

			var channel = new TcpChannel(props, null, serverProvider);

			ChannelServices.RegisterChannel(channel, false);
		}
	}
}
