namespace LorneLix.Licence.InstalledSoftwareLicensing_v2;

/// <summary>
/// The licence service's operations as the licence manager calls them.
/// </summary>
public interface IInstalledSoftwareLicensingService
{
    /// <summary>
    /// Every other operation takes the webSessionID this returns as its first argument.
    /// </summary>
    GetNewWebSessionID_ServiceResponse GetNewWebSessionID();

    CheckLicences_ServiceResponse CheckLicences(long webSessionID, GridInfo gridInfo, ProgramInfo program);

    Activate_ServiceResponse Activate(long webSessionID, string username, long licenceID, string machineCode);

    DeActivate_ServiceResponse DeActivate(long webSessionID, string username, long licenceID);

    StartSession_ServiceResponse StartSession(long webSessionID, string username, ProgramInfo program, long licenceID, string information);

    /// <summary>
    /// UpdateSession and EndSession take the licenceSessionID, not the licenceID passed to
    /// StartSession.
    /// </summary>
    UpdateSession_ServiceResponse UpdateSession(long webSessionID, string username, long licenceSessionID);

    EndSession_ServiceResponse EndSession(long webSessionID, string username, long licenceSessionID);

    GetTrialProductOptions_ServiceResponse GetTrialProductOptions(long webSessionID, string username, ProgramInfo program);

    OrderProductOption_ServiceResponse OrderProductOption(long webSessionID, string username, long productOptionID);
}
