/*
 * Collects a one-time description of the host machine, the runtime and the current user. On first
 * access, the lazy Instance reads Environment, SystemInformation, TimeZoneInfo and the registry,
 * then hands the values to the constructor. The registry helper reads the .NET Framework 4.x
 * Release value and passes it to CheckFor45PlusVersion, which turns the number into a version
 * label. Most properties are get-only, but the user and time zone ones also have setters.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace lornelix.UpdateEngine {
  public class EnvironmentAnalyticsDto {
    public EnvironmentAnalyticsDto(OperatingSystemAnalyticsDto osVersion, int processorCount, bool is64BitOperatingSystem, bool is64BitProcess, string commonLanguageRuntimeVersion, string frameworkVersion, string machineName, string userDomainName, string userName, string timeZoneId, string timeZoneName) {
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
    /// <summary>
    /// Unlike the properties above, these four have public setters, so callers can overwrite them
    /// after the snapshot has been built.
    /// </summary>
    public string UserDomainName { get; set; }
    public string UserName { get; set; }
    public string TimeZoneId { get; set; }
    public string TimeZoneName { get; set; }

    /// <summary>
    /// Opens HKLM through the 32-bit registry view and returns a label for the installed 4.x
    /// Framework, or a fixed not-detected message when no Release value is found.
    /// </summary>
    private static string GetDotNetFrameworkVersionFromRegistry() {
      using (RegistryKey ndpKey =
             RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
               .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")) {
        // The ?. operator yields null when the subkey does not exist, so a missing key takes the
        // not-detected branch instead of throwing.
        object releaseKey = ndpKey?.GetValue("Release");

        if (releaseKey != null) {
          // The result is the label followed by the raw value; for example, a Release of 394806
          // passes the 394802 test and gives "4.6.2 (394806)".
          return $"{CheckFor45PlusVersion((int)releaseKey)} ({releaseKey})";
        }
        else {
          return ".NET Framework Version 4.5 or later is not detected.";
        }
      }
    }

    // Checking the version using >= will enable forward compatibility,
    // however you should always compile your code on newer versions of
    // the framework to ensure your app works the same.
    private static string CheckFor45PlusVersion(int releaseKey) {
      // Thresholds are tested from highest to lowest, so the first match is the newest label whose
      // minimum the value reaches; putting a lower test first would hide the newer versions.
      if (releaseKey >= 461808) {
        return "4.7.2 or later";
      }

      if (releaseKey >= 461308) {
        return "4.7.1";
      }

      if (releaseKey >= 460798) {
        return "4.7";
      }

      if (releaseKey >= 394802) {
        return "4.6.2";
      }

      if (releaseKey >= 394254) {
        return "4.6.1";
      }

      if (releaseKey >= 393295) {
        return "4.6";
      }

      if (releaseKey >= 379893) {
        return "4.5.2";
      }

      if (releaseKey >= 378675) {
        return "4.5.1";
      }

      if (releaseKey >= 378389) {
        return "4.5";
      }

      // This code should never execute. A non-null release key
      // should mean that 4.5 or later is installed.
      return "No 4.5 or later version detected";
    }

    /// <summary>
    /// The values are gathered only when Value is first read; later reads return that same object,
    /// and the default Lazy mode runs the factory once even when threads race.
    /// </summary>
    public static Lazy<EnvironmentAnalyticsDto> Instance = new Lazy<EnvironmentAnalyticsDto>(() => {
      var clrVersion = Environment.Version.ToString();
      var frameworkVersion = GetDotNetFrameworkVersionFromRegistry();
      // The local named is64BitProcess holds the operating-system flag and is passed in the
      // constructor's is64BitOperatingSystem slot; the next local does the same with the process
      // flag, so each property receives the matching Environment value.
      var is64BitProcess = Environment.Is64BitOperatingSystem;
      var is64BitOperatingSystem = Environment.Is64BitProcess;
      var machineName = Environment.MachineName;
      var processorCount = Environment.ProcessorCount;

      return new EnvironmentAnalyticsDto(
          new OperatingSystemAnalyticsDto(
          EnvironmentHelper.OperatingSystemFriendlyName(),
          Environment.OSVersion.Version,
          Environment.OSVersion.Platform,
          Environment.OSVersion.ServicePack,
          Environment.OSVersion.VersionString)
        ,processorCount
        ,is64BitProcess
        ,is64BitOperatingSystem
        ,clrVersion
        ,frameworkVersion
        ,machineName
        ,SystemInformation.UserDomainName
        ,SystemInformation.UserName
      , TimeZoneInfo.Local.Id
      , TimeZoneInfo.Local.DisplayName
      );
    });
  }
}
