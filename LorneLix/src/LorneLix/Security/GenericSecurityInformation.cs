/*
 * Keeps a list of identity names paired with access rights for a setting, saves and loads it as
 * one "name:rights" line per entry, and turns it into permission objects for reading, editing and
 * deleting. Read permission covers every listed identity, while edit and delete cover only entries
 * whose rights equal AccessRights.ReadWrite. The three permission objects are built on first use
 * and cached, and assigning Rights clears the cache so they are rebuilt from the new list.
 * ToBuilder asks the factory passed in at construction for an editable builder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json.Linq;
using lornelix.Enumerations;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Globalization;

namespace lornelix.Security {
  /// <summary>
  /// Contains the access rights allowed for each user.
  /// </summary>
  [DebuggerTypeProxy(typeof (GenericSecurityInformationBuilder))]
  public sealed class GenericSecurityInformation : ISecurityInformation {
    private const char _seperatorChar = ':';
    private List<GenericSecurityAccessRightsInformation> _rights;
    private IHasPermission _readSettingPermission;
    private IHasPermission _editSettingPermission;
    private IHasPermission _deleteSettingPermission;
    private readonly GenericSecurityInformationBuilderFactory _factory;


    internal GenericSecurityInformation(GenericSecurityInformationBuilderFactory factory, List<GenericSecurityAccessRightsInformation> rights) {
      _factory = factory;
      Rights = rights;
    }

    public string SaveToString() {
      var sb = new StringBuilder();
      foreach ( GenericSecurityAccessRightsInformation info in Rights) {
        // Each entry becomes one line of name, separator and rights value, so a name ab with value
        // V gives "ab:V"; a name that itself contains ':' still loads correctly because
        // LoadFromString splits on the last separator.
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture,"{0}{1}{2}", info.Identity.Name, _seperatorChar, info.Rights.Value));
      }
      return sb.ToString();
    }


    public void LoadFromString(string value) {
      if ( value == null ) {
        throw new ArgumentNullException("value");
      }
      // Lines are split on Environment.NewLine, which is what AppendLine writes, and blank lines
      // are dropped.
      var lines = value.Split(new[] { Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
      foreach ( string line in lines ) {
        if ( line.Length > 1 ) {
          // The last ':' is used so the name part may contain colons; a line without one gives -1
          // and is skipped, and an index of 0 or 1 is skipped too, so names shorter than two
          // characters are not loaded.
          int lastSeperatorIndex = line.LastIndexOf(_seperatorChar);
          if(lastSeperatorIndex > 1 && lastSeperatorIndex <= line.Length) {
            string name = line.Substring(0, lastSeperatorIndex);
            AccessRightsEnumeration rightValue;
            // Text after the separator is parsed as an AccessRightsEnumeration name or number;
            // lines that fail to parse are ignored, and parsed entries are appended to the
            // existing list rather than replacing it.
            if( Enum.TryParse(line.Substring(lastSeperatorIndex + 1), out rightValue)) {
              AccessRights rights = Enumeration<AccessRights, AccessRightsEnumeration>.ParseFromValue(rightValue);
              Rights.Add(new GenericSecurityAccessRightsInformation(new GenericIdentity(name), rights));
            }
          }
        }
      }
    }

    private void ResetPermissions() {
      _readSettingPermission = null;
      _editSettingPermission = null;
      _deleteSettingPermission = null;
    }

    public IList<GenericSecurityAccessRightsInformation> Rights {
      get {
          return _rights;
      }
      private set {
        // ToList copies the incoming sequence, so later changes to the caller's list do not reach
        // this object.
        _rights = value.ToList();
        // Cached permissions were built from the old list, so they are cleared here.
        ResetPermissions();
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
    public static readonly IIdentity EveryoneIdentity = new GenericIdentity(EveryoneName);

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    internal static string EveryoneName {
      get {
        try {
          // The World SID is translated to the account name the local system uses; the property
          // recomputes this on every access, and if translation fails the plain name "Everyone" is
          // returned.
          var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
          var ntAccount = (NTAccount)everyone.Translate(typeof(NTAccount));
          return ntAccount.Value;
        }
        catch ( Exception) {
          //This should never occur on any machine, but just to make sure that we don't crash on a machine that doesn't have an everyone sid, 
          //we will just return a name that obviously won't work.
        }
        return "Everyone";
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanReadSetting {
      get {
        if ( _readSettingPermission == null ) {
          // Each listed identity becomes a principal whose only role is the Everyone name, and the
          // permission accepts all of them.
          IEnumerable<GenericPrincipal> principals = Rights.Select(r => new GenericPrincipal(r.Identity, new[]{EveryoneName}));
          _readSettingPermission = new PrincipalNamePermission(principals);
        }
        return _readSettingPermission;
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanEditSetting {
      get {
        if ( _editSettingPermission == null ) {
          // Only entries with exactly ReadWrite rights may edit; CanDeleteSetting applies the same
          // filter.
          IEnumerable<GenericPrincipal> principals = Rights.Where(r => r.Rights == AccessRights.ReadWrite).Select(r => new GenericPrincipal(r.Identity, new[]{EveryoneName}));
          _editSettingPermission = new PrincipalNamePermission(principals);
        }
        return _editSettingPermission;
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanDeleteSetting {
      get {
        if ( _deleteSettingPermission == null ) {
          IEnumerable<GenericPrincipal> principals = Rights.Where(r => r.Rights == AccessRights.ReadWrite).Select(r => new GenericPrincipal(r.Identity, new[]{EveryoneName}));
          _deleteSettingPermission = new PrincipalNamePermission(principals);
        }
        return _deleteSettingPermission;
      }
    }

    public ISecurityInformationBuilderFactory Factory {
      get {
        return _factory;
      }
    }

    public ISecurityInformationBuilder ToBuilder() {
      // Delegates to the factory supplied at construction, passing this object so the builder
      // starts from its rights.
      return Factory.GetBuilder(this);
    }

    public IHasPermission CanViewPermissions {
      get {
        // A new AlwaysHasPermission is returned on each call rather than cached.
        return new AlwaysHasPermission();
      }
    }
  }
}
