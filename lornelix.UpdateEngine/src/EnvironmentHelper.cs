/*
 * Reads the operating system's display caption with a WMI query. If the query returns no caption
 * or throws, it returns a shared fallback text.
 */
using Serilog;
using System;
using System.Linq;
using System.Management;

namespace lornelix.UpdateEngine
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Returned whenever no caption can be read, so callers can compare a result against it.
        /// </summary>
        public static string UnknownOperatingSystemFriendlyName = "Unknown";

        public static string OperatingSystemFriendlyName()
        { 
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");

                // Only the first result's Caption is used. An empty result set gives null, which
                // leads to the fallback.
                object caption = searcher.Get()
                    .OfType<ManagementObject>()
                    .Select(m => m.GetPropertyValue("Caption"))
                    .FirstOrDefault();

                return caption?.ToString() ?? UnknownOperatingSystemFriendlyName;
            }
            catch (Exception)
            { 
                // Any failure of the query is swallowed here and yields the fallback instead of an
                // exception.
                return UnknownOperatingSystemFriendlyName;
            }
        }
    }
}
