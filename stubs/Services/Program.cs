// Stand-in for the vendor's web services: starts StandInServer on 127.0.0.1 with one SoapService per service.
// Usage: Services.exe --port <port> [--config <folder of DataSet XML files>] [--data <folder of data files and schemas>]
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn.Services
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }

            if (!options.TryGetValue("port", out var portText) || !int.TryParse(portText, out var port))
            {
                Console.Error.WriteLine("Usage: Services.exe --port <port> [--config <folder of DataSet XML files>] [--data <folder of data files and schemas>]");
                return 2;
            }

            using (var server = new StandInServer(port))
            {
                server.Add(new LicenceService());
                if (options.TryGetValue("config", out var configFolder))
                {
                    server.Add(new ConfigurationService(configFolder));
                }
                if (options.TryGetValue("data", out var dataFolder))
                {
                    server.Add(new DataService(dataFolder));
                }
                server.Start();

                foreach (var url in server.ServiceUrls)
                {
                    Console.WriteLine(url);
                }
                Console.WriteLine("Stand-in services running; Ctrl+C stops them.");

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
