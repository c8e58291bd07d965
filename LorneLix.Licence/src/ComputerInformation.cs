/*
 * Collects a description of the running machine when constructed: OS bitness, runtime description,
 * and OS name and version. For the OS name and version the constructor tries WMI, then the
 * registry, then ComputerInfo, then a regex over the runtime's OS description, stopping at the
 * first step that reports success. ToString joins the properties into the one-line text that
 * LicenceManager sends when it starts a licence session.
 */
using LorneLix.Licence.InstalledSoftwareLicensing_v2;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Management;
using Microsoft.VisualBasic.Devices;

namespace LorneLix.Licence
{
    /// <summary>
    /// Reports information about the current computer
    /// </summary>
    public class ComputerInformation
    {
        /// <summary>
        /// Initialises a new instance of <see cref="ComputerInformation"/>
        /// </summary>
        public ComputerInformation()
        {
            // Reports the bitness of the operating system, not of the process, so a 32-bit process
            // on 64-bit Windows still gives "64-bit".
            Architecture = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

            // Uses the runtime's own description where there is one, otherwise falls back to text
            // built from the CLR version.
            DotNetVersion = RuntimeInformation.FrameworkDescription ?? string.Format(".NET Version {0}", Environment.Version);

            // Each source returns true when it ran without an exception, so the first one to
            // succeed wins and the later ones are never tried.
            if (!InitFromWMI())
            {
                if (!InitFromRegistry())
                {
                    if (!IntiFromComputerInfo())
                    {
                        // Last resort: splits the OS description at the last space that is
                        // followed by a dotted version. For example, "Microsoft Windows
                        // 10.0.19045" gives "Microsoft Windows" and "10.0.19045". With no match,
                        // both properties stay null.
                        var operatingSystemWithVersionMatcher = new Regex(@"(?<OperatingSystemFullName>.*) (?<OperatingSystemVersion>\d+\.\d+\.\d+(\.\d+)?)");
                        var operatingSystemWithVersionMatch = operatingSystemWithVersionMatcher.Match(RuntimeInformation.OSDescription);
                        if (operatingSystemWithVersionMatch.Success)
                        {
                            OperatingSystemFullName = operatingSystemWithVersionMatch.Groups["OperatingSystemFullName"].Value;
                            OperatingSystemVersion = operatingSystemWithVersionMatch.Groups["OperatingSystemVersion"].Value;
                        }
                    }
                }
            }
        }

        private bool InitFromWMI()
        {
            try
            {
                var searcher =
                  new ManagementObjectSearcher("SELECT Caption, Version, OSArchitecture FROM Win32_OperatingSystem");

                // Takes only the first returned instance. An empty result skips the loop and
                // returns false, and a missing property throws into the catch.
                foreach (var carObject in searcher.Get())
                {
                    OperatingSystemFullName = carObject["Caption"].ToString();
                    OperatingSystemVersion = carObject["Version"].ToString();

                    return true; //We have our values so stop.
                }
            }
            catch { }
            return false;
        }

        private bool InitFromRegistry()
        {
            try
            {
                // A missing key makes GetValue return null, so ToString below throws and the
                // method returns false. A missing value name yields the "" default instead.
                var productName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
                var versionMajor = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", "");
                var versionMinor = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", "");
                var versionBuild = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "");

                OperatingSystemFullName = productName.ToString();
                // Joins the parts with dots, so major 10, minor 0 and build 19045 give
                // "10.0.19045".
                OperatingSystemVersion = $"{versionMajor}.{versionMinor}.{versionBuild}";
                return true;
            }
            catch { }
            return false;
        }

        private bool IntiFromComputerInfo()
        {
            try
            {
                var myComputer = new ComputerInfo();
                var productInfo = myComputer.OSFullName;
                var productInfo2 = myComputer.OSVersion;
                return true;
            }
            catch { }
            return false;
        }


        /// <summary>
        /// The Operating System
        /// </summary>
        public string OperatingSystemFullName { get; private set; }

        /// <summary>
        /// The Version of the Operating System
        /// </summary>
        public string OperatingSystemVersion { get; private set; }

        /// <summary>
        /// The Architecture of the operating system - 32-bit or 64-bit
        /// </summary>
        public string Architecture { get; private set; }

        /// <summary>
        /// The version of the .net framework that the program is running on
        /// </summary>
        public string DotNetVersion { get; private set; }

        /// <summary>
        /// Provides a string indentifying the informations
        /// </summary>
        /// <returns>The computer information in a human readable form</returns>
        public override string ToString()
        {
            // Null properties concatenate as empty text.
            return
                OperatingSystemFullName + ", Version " + OperatingSystemVersion +
                " " +
                Architecture +
                " " +
                DotNetVersion;
        }
    }
}
