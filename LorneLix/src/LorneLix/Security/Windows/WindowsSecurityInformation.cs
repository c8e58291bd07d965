/*
 * Exposes a SettingSecurity object as an ISecurityInformation. Saving writes only the
 * access-control section as SDDL, with SID aliases expanded to full SIDs, and loading parses SDDL
 * into a new SettingSecurity. Read, edit and delete permissions are SettingSecurityPermission
 * objects over the current SettingSecurity with ReadValue, ChangeValue and Delete rights. They are
 * built on first use and cached until SettingSecurity is replaced.
 */
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable UnusedVariable
namespace lornelix.Security.Windows {
  /// <summary>
  /// Contains the access rights allowed for each user.
  /// </summary>
  [DebuggerTypeProxy(typeof(WindowsSecurityInformationBuilder))]
  public sealed class WindowsSecurityInformation : ISecurityInformation {
    private SettingSecurity _settingSecurity;
    private IHasPermission _readSettingPermission;
    private IHasPermission _editSettingPermission;
    private IHasPermission _deleteSettingPermission;

    internal static readonly SettingRights ReadRights = SettingRights.Read;
    /// <summary>
    /// EditRights combines the TakeOwnership and Change flags into one mask.
    /// </summary>
    internal static readonly SettingRights EditRights = SettingRights.TakeOwnership | SettingRights.Change;
    private readonly WindowsSecurityInformationBuilderFactory _factory;


    internal WindowsSecurityInformation(WindowsSecurityInformationBuilderFactory factory) {
      _factory = factory;
      // Starts with a new, empty SettingSecurity; the second constructor then replaces it with the
      // one given.
      SettingSecurity = new SettingSecurity();
    }

    internal WindowsSecurityInformation(WindowsSecurityInformationBuilderFactory factory, SettingSecurity settingSecurity) : this(factory) {
      SettingSecurity = settingSecurity;
    }

    public string SaveToString() {
      // AccessControlSections.Access limits the SDDL to the access-control list, leaving out the
      // owner, group and audit sections.
      string security = SettingSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
      return SddlHelper.RemoveSidAliases(security);
    }

    public void LoadFromString(string value) {
      var temp = new SettingSecurity();
      // The SDDL is parsed into a fresh object first, so if parsing throws, the current
      // SettingSecurity and cached permissions stay as they were; the assignment after it clears
      // the cache.
      temp.SetSecurityDescriptorSddlForm(value);
      SettingSecurity = temp; // Reset the permission objects.
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    private void ContractInvariantMethod() {}

    public SettingSecurity SettingSecurity {
      get {
        return _settingSecurity;
      }
      private set {
        _settingSecurity = value;
        // Permission objects hold the previous SettingSecurity, so they are cleared whenever it is
        // replaced.
        ResetPermissions();
      }
    }

    private void ResetPermissions() {
      _readSettingPermission = null;
      _editSettingPermission = null;
      _deleteSettingPermission = null;
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanReadSetting {
      get {
        if ( _readSettingPermission == null ) {
          _readSettingPermission = new SettingSecurityPermission(SettingSecurity, SettingRights.ReadValue);
        }
        return _readSettingPermission;
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanEditSetting {
      get {
        if ( _editSettingPermission == null ) {
          _editSettingPermission = new SettingSecurityPermission(SettingSecurity, SettingRights.ChangeValue);
        }
        return _editSettingPermission;
      }
    }

    [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
    public IHasPermission CanDeleteSetting {
      get {
        if ( _deleteSettingPermission == null ) {
          _deleteSettingPermission = new SettingSecurityPermission(SettingSecurity, SettingRights.Delete);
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
      // Delegates to the factory given at construction, passing this object as the source for the
      // builder.
      return Factory.GetBuilder(this);
    }

    public IHasPermission CanViewPermissions {
      get {
        return new AlwaysHasPermission();
      }
    }
  }
}
