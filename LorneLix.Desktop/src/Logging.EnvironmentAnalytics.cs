/*
 * Gathers a one-time snapshot of the machine, runtime, user and time zone for the logging setup to
 * serialise into log file headers. The Lazy Instance builds it on the first read of Value, calling
 * the registry lookup for the .NET Framework version and the WMI query for the operating system
 * caption. Each lookup turns its own failures into a fallback string, so the snapshot is still
 * built when the registry key or the WMI query is unavailable. The DTOs only carry values and do
 * no probing of their own.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace LorneLix.Desktop
{
    public partial class Logging
    {
        public class OperatingSystemAnalyticsDto
        {
            public OperatingSystemAnalyticsDto(string friendlyName, Version version, PlatformID platform, string servicePack, string full)
            {
                FriendlyName = friendlyName;
                // The version and platform are stored as text, so the enum shows in the serialised
                // JSON by its name (for example "Win32NT") rather than its number.
                Version = version.ToString();
                Platform = Enum.GetName(typeof(PlatformID), platform);
                ServicePack = servicePack;
                Full = full;
            }
            public string FriendlyName { get; set; }

            public string Version { get; set; }

            public string Platform { get; set; }

            public string ServicePack { get; set; }

            public string Full { get; set; }
        }

        public class EnvironmentAnalyticsDto
        {
            public EnvironmentAnalyticsDto(OperatingSystemAnalyticsDto osVersion, int processorCount,
                bool is64BitOperatingSystem, bool is64BitProcess, string commonLanguageRuntimeVersion,
                string frameworkVersion, string machineName,
                string userDomainName, string userName, string timeZoneId, string timeZoneName)
            {
                OSVersion = osVersion;

                ProcessorCount = processorCount;
                Is64BitOperatingSystem = is64BitOperatingSystem;
                Is64BitProcess = is64BitProcess;
                CommonLanguageRuntimeVersion = commonLanguageRuntimeVersion;
                FrameworkVersion = frameworkVersion;
                MachineName = machineName;
                UserDomainName = userDomainName;
                UserName = userName;
                TimeZoneId = timeZoneId;
                TimeZoneName = timeZoneName;
            }

            public OperatingSystemAnalyticsDto OSVersion { get; }

            public int ProcessorCount { get; }

            public bool Is64BitOperatingSystem { get; }

            public bool Is64BitProcess { get; }

            public string CommonLanguageRuntimeVersion { get; }

            public string FrameworkVersion { get; }

            public string MachineName { get; }
            public string UserDomainName { get; set; }
            public string UserName { get; set; }
            public string TimeZoneId { get; set; }
            public string TimeZoneName { get; set; }

            /// <summary>
            /// Reads the 32-bit registry view of HKLM. A non-blank "Version" value wins; otherwise
            /// the numeric "Release" value is mapped to a label. A missing key gives a null ndpKey,
            /// which the null-conditional reads turn into the "not detected" message instead of an
            /// exception.
            /// </summary>
            private static string GetDotNetFrameworkVersionFromRegistry()
            {
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    var versionValue = (ndpKey?.GetValue("Version"));

                    //Don't crash just because the registry read failed
                    if (versionValue != null && !(versionValue is string str && string.IsNullOrWhiteSpace(str)))
                    {
                        return versionValue.ToString();
                    }

                    var releaseValue = ndpKey?.GetValue("Release");

                    // With Release 461808 the result is "4.7.2 (461808)", which keeps the raw
                    // number next to the mapped label.
                    return releaseValue != null ? $"{CheckFor45PlusVersion((int)releaseValue)} ({releaseValue})" : ".NET Framework Version 4.5 or later is not detected.";
                }
            }

            // Checking the version using >= will enable forward compatibility, 
            // however you should always compile your code on newer versions of
            // the framework to ensure your app works the same.
            private static string CheckFor45PlusVersion(int releaseKey)
            {
                // The thresholds are checked from highest to lowest, so the first match is the
                // newest version the key reaches. For example, 461310 fails the 4.8 and 4.7.2
                // checks and returns "4.7.1".
                if (releaseKey >= 528040)
                    return "4.8 or later";
                if (releaseKey >= 461808)
                    return "4.7.2";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";
                // This code should never execute. A non-null release key should mean
                // that 4.5 or later is installed.
                return "No 4.5 or later version detected";
            }

            /// <summary>
            /// The factory runs once, on the first read of Value. Later reads return the same
            /// object, so values such as the time zone reflect the moment of that first read.
            /// </summary>
            public static Lazy<EnvironmentAnalyticsDto> Instance = new Lazy<EnvironmentAnalyticsDto>(() =>
            {
                var commonLanguageRuntimeVersion = Environment.Version.ToString();
                var frameworkVersion = GetDotNetFrameworkVersionFromRegistry();

                var is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
                var is64BitProcess = Environment.Is64BitProcess;
                var machineName = Environment.MachineName;

                var processorCount = Environment.ProcessorCount;

                return new EnvironmentAnalyticsDto(
                    new OperatingSystemAnalyticsDto(EnvironmentHelper.OperatingSystemFriendlyName(), Environment.OSVersion.Version,
                        Environment.OSVersion.Platform,
                        Environment.OSVersion.ServicePack, Environment.OSVersion.VersionString),
                    processorCount, is64BitOperatingSystem, is64BitProcess, commonLanguageRuntimeVersion, frameworkVersion,
                    machineName,
                    Environment.UserDomainName, Environment.UserName, TimeZoneInfo.Local.Id,
                    TimeZoneInfo.Local.DisplayName);
            });
        }

        public enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2
        }

        /// <summary>
        /// Provides helper functionality for getting details about the current environment.
        /// </summary>
        public static class EnvironmentHelper
        {
            /// <summary>
            /// Hacky way to get the friendly name of the operating system
            /// </summary>
            public static string OperatingSystemFriendlyName()
            {
                try
                {
                    // Retrieve the friendly name from the WMI
                    var result =
                        new System.Management.ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get()
                            .OfType<System.Management.ManagementObject>()
                            .Select(m => m.GetPropertyValue("Caption")).FirstOrDefault()?.ToString();

                    return result ?? UnknownOperatingSystemFriendlyName;
                }
                catch (Exception)
                {
                    //swallow the exception because this shouldn't make the app fail
                    return UnknownOperatingSystemFriendlyName;
                }
            }

            /// <summary>
            /// This is a mutable public static, so callers can change the fallback text returned by
            /// OperatingSystemFriendlyName.
            /// </summary>
            public static string UnknownOperatingSystemFriendlyName = "Unknown";
        }
    }
}
