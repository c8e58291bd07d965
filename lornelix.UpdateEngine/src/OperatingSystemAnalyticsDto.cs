/*
 * Carries operating system details as plain strings, turning the version and platform into text
 * when constructed.
 */
using System;

namespace lornelix.UpdateEngine
{
    public class OperatingSystemAnalyticsDto
    {
        public OperatingSystemAnalyticsDto(string friendlyName, Version version, PlatformID platform, string servicePack, string full)
        {
            FriendlyName = friendlyName;
            // The version must not be null. Its text form is dotted, so a Version of 6.1 becomes
            // "6.1".
            Version = version.ToString();
            // Enum.GetName gives the member name, so PlatformID.Win32NT becomes "Win32NT". A value
            // not defined in the enum gives null.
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
}
