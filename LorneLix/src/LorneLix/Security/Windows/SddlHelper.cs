/*
 * Rewrites SDDL strings so that each ACE names its trustee by a full SID value instead of a
 * two-letter alias. RemoveSidAliases finds the local machine's account domain SID once. It then
 * passes every ACE matched by AceStringRegex to ReplaceSidAliasWithFullSidValue, which looks the
 * alias up in SidStringsToWellKnownSidTypeMappings and builds the SID. ACEs whose SID field is not
 * a listed alias, or whose SID cannot be built, are left as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Globalization;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
namespace lornelix.Security.Windows {
  public static class SddlHelper {
    /// <summary>
    /// Matches one ACE of the form (type;flags;rights;object guid;inherit object
    /// guid;SID[;(resource attribute)]): for "(A;;FA;;;BA)" Pre is "(A;;FA;;;", Sid is "BA" and
    /// Post is ")".
    /// </summary>
    private static readonly Regex AceStringRegex = 
      new Regex(@"(?<Pre>\([^;]*?;[^;]*?;[^;]*?;[^;]*?;[^;]*?;)(?<Sid>[^;]*?)(?<Post>(;\(.*?\))?\))", RegexOptions.Compiled);

    public static string RemoveSidAliases(string sddl) {
      // If no machine SID is found this is null, and the first matched ACE then makes
      // ReplaceSidAliasWithFullSidValue throw ArgumentNullException; a string with no ACEs comes
      // back unchanged.
      var domainSid = GetLocalComputerSid();
      sddl = AceStringRegex.Replace(sddl, match => ReplaceSidAliasWithFullSidValue(domainSid, match));
      return sddl;
    }

    
    
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public static string ReplaceSidAliasWithFullSidValue(SecurityIdentifier domainSid, Match match) {
      if (domainSid == null ) {
        throw new ArgumentNullException("domainSid");
      }
      if ( match == null ) {
        throw new ArgumentNullException("match");
      }
      string currentSidValue = match.Groups["Sid"].Value;
      // The lookup is case-sensitive, so only upper-case aliases present in the table are
      // rewritten.
      if(SidStringsToWellKnownSidTypeMappings.ContainsKey(currentSidValue)) {
        var currentWellKnownSidType = SidStringsToWellKnownSidTypeMappings[currentSidValue];
        try {
          // The domain SID is needed by account-relative types such as AccountAdministratorSid; in
          // the BA example the result is "(A;;FA;;;" followed by the SID value and ")".
          var sid = new SecurityIdentifier(currentWellKnownSidType, domainSid);
          return match.Groups["Pre"].Value + sid.Value + match.Groups["Post"].Value;
        }
        catch ( Exception) {
          //ignore the error and keep the current value
        }
      }

      return match.Value;
    }


    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    public static SecurityIdentifier GetLocalComputerSid() {
      // Binds to the local machine through the WinNT directory provider and walks its child
      // entries until one yields a readable objectSid.
      using(var localMachineAsDirEntry = new DirectoryEntry(string.Format(CultureInfo.InvariantCulture, "WinNT://{0},Computer", Environment.MachineName))) {
        //Note that this logic is definitely not the cheapest way of getting the sid for the current machine
        foreach ( DirectoryEntry entry in localMachineAsDirEntry.Children.Cast<DirectoryEntry>() ) {
          try {
            var sid = new SecurityIdentifier((byte[])entry.Properties["objectSid"].Value, 0);
            // AccountDomainSid keeps only the domain part of the account's SID; entries whose SID
            // cannot be read are skipped.
            return sid.AccountDomainSid;
          }
          catch ( Exception ) {
            //Ignore errors, just as long as we find one
          }
        }
      }
      return null;
    }


    /// <summary>
    /// Keys are SDDL SID aliases, and only these are expanded; the dictionary is public and
    /// mutable, so adding an entry changes what RemoveSidAliases rewrites.
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
    public static readonly IDictionary<string, WellKnownSidType> SidStringsToWellKnownSidTypeMappings = new Dictionary<string, WellKnownSidType>{
        { "AN", WellKnownSidType.AnonymousSid },
        { "AO", WellKnownSidType.BuiltinAccountOperatorsSid },
        { "AU", WellKnownSidType.AuthenticatedUserSid },
        { "BA", WellKnownSidType.BuiltinAdministratorsSid },
        { "BG", WellKnownSidType.BuiltinGuestsSid },
        { "BO", WellKnownSidType.BuiltinBackupOperatorsSid },
        { "BU", WellKnownSidType.BuiltinUsersSid },
        { "CG", WellKnownSidType.CreatorGroupSid },
        { "CO", WellKnownSidType.CreatorOwnerSid },
        { "ED", WellKnownSidType.EnterpriseControllersSid },
        { "IU", WellKnownSidType.InteractiveSid },
        { "LA", WellKnownSidType.AccountAdministratorSid },
        { "LG", WellKnownSidType.AccountGuestSid },
        { "LS", WellKnownSidType.LocalServiceSid },
        { "MU", WellKnownSidType.BuiltinPerformanceMonitoringUsersSid },
        { "NO", WellKnownSidType.BuiltinNetworkConfigurationOperatorsSid },
        { "NS", WellKnownSidType.NetworkServiceSid },
        { "NU", WellKnownSidType.NetworkSid },
        { "PO", WellKnownSidType.BuiltinPrintOperatorsSid },
        { "PS", WellKnownSidType.SelfSid },
        { "PU", WellKnownSidType.BuiltinPowerUsersSid },
        { "RC", WellKnownSidType.RestrictedCodeSid },
        { "RD", WellKnownSidType.BuiltinRemoteDesktopUsersSid },
        { "RE", WellKnownSidType.BuiltinReplicatorSid },
        { "RU", WellKnownSidType.BuiltinPreWindows2000CompatibleAccessSid },
        { "SO", WellKnownSidType.BuiltinSystemOperatorsSid },
        { "SU", WellKnownSidType.ServiceSid },
        { "SY", WellKnownSidType.LocalSystemSid },
        { "WD", WellKnownSidType.WorldSid },
    };
  }
}
