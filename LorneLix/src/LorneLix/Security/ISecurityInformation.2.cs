/*
 * Read-only security description exposing four permission checks, with string save and load for
 * persistence and ToBuilder for making changes.
 */
namespace lornelix.Security
{
    public interface ISecurityInformation
    {
        IHasPermission CanReadSetting { get; }
        IHasPermission CanEditSetting { get; }
        IHasPermission CanDeleteSetting { get; }
        IHasPermission CanViewPermissions { get; }
       
        string SaveToString();
        void LoadFromString(string value);

        ISecurityInformationBuilder ToBuilder(); //Creates mutable access to this object
    }
}
