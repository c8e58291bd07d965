/*
 * Defines what a setting's security record offers: permission checks for reading, editing,
 * deleting and viewing permissions, saving to and loading from a string, and conversion to a
 * builder for editing.
 */
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics.CodeAnalysis;

namespace lornelix.Security {
  public interface ISecurityInformation {
    IHasPermission CanReadSetting { get; }
    IHasPermission CanEditSetting { get; }
    IHasPermission CanDeleteSetting { get; }
    IHasPermission CanViewPermissions { get; }

    string SaveToString();

    void LoadFromString(string value);

    ISecurityInformationBuilder ToBuilder();
  }
}
