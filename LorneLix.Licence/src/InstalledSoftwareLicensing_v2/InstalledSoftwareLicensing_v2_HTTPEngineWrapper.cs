/*
 * Turns each licensing operation into a call to HttpEngine.CallWebService. Every call passes the
 * shared generated service proxy, the operation's name and its arguments, then casts the untyped
 * result to the matching response type. Every method except GetNewWebSessionID takes a
 * webSessionID as its first argument. StartSession takes a licenceID, while UpdateSession and
 * EndSession take a licenceSessionID.
 */
using LorneLix.Net.Http;

namespace LorneLix.Licence.InstalledSoftwareLicensing_v2;

public class InstalledSoftwareLicensing_v2_HTTPEngineWrapper : IInstalledSoftwareLicensingService
{
    /// <summary>
    /// One proxy is created with the wrapper and passed to every call, so all operations on one
    /// wrapper go through the same proxy instance.
    /// </summary>
    private readonly LorneLix.Licence.InstalledSoftwareLicensing_v2.InstalledSoftwareLicensing_v2 service = new LorneLix.Licence.InstalledSoftwareLicensing_v2.InstalledSoftwareLicensing_v2();

    /// <summary>
    /// This operation takes no parameters, so null is passed in place of an argument array.
    /// </summary>
    public GetNewWebSessionID_ServiceResponse GetNewWebSessionID() =>
        (GetNewWebSessionID_ServiceResponse)HttpEngine.CallWebService(service, nameof(GetNewWebSessionID), null);

    /// <summary>
    /// The argument array lists values in the same order as this method's parameters; swapping
    /// entries would send values in different positions.
    /// </summary>
    public CheckLicences_ServiceResponse CheckLicences(
      long webSessionID,
      GridInfo gridInfo,
      ProgramInfo program) =>
        (CheckLicences_ServiceResponse)HttpEngine.CallWebService(service, nameof(CheckLicences), new object[]
        {
      webSessionID,
      gridInfo,
      program
        });

    public Activate_ServiceResponse Activate(
      long webSessionID,
      string username,
      long licenceID,
      string machineCode) =>
        (Activate_ServiceResponse)HttpEngine.CallWebService(service, nameof(Activate), new object[]
        {
      webSessionID,
      username,
      licenceID,
      machineCode
        });

    public DeActivate_ServiceResponse DeActivate(
      long webSessionID,
      string username,
      long licenceID) =>
        (DeActivate_ServiceResponse)HttpEngine.CallWebService(service, nameof(DeActivate), new object[]
        {
      webSessionID,
      username,
      licenceID
        });

    public StartSession_ServiceResponse StartSession(
      long webSessionID,
      string username,
      ProgramInfo program,
      long licenceID,
      string information) =>
        (StartSession_ServiceResponse)HttpEngine.CallWebService(service, nameof(StartSession), new object[]
        {
      webSessionID,
      username,
      program,
      licenceID,
      information
        });

    public UpdateSession_ServiceResponse UpdateSession(
      long webSessionID,
      string username,
      long licenceSessionID) =>
        (UpdateSession_ServiceResponse)HttpEngine.CallWebService(service, nameof(UpdateSession), new object[]
        {
      webSessionID,
      username,
      licenceSessionID
        });

    public EndSession_ServiceResponse EndSession(
      long webSessionID,
      string username,
      long licenceSessionID) =>
        (EndSession_ServiceResponse)HttpEngine.CallWebService(service, nameof(EndSession), new object[]
        {
      webSessionID,
      username,
      licenceSessionID
        });

    public GetTrialProductOptions_ServiceResponse GetTrialProductOptions(
      long webSessionID,
      string username,
      ProgramInfo program) =>
        (GetTrialProductOptions_ServiceResponse)HttpEngine.CallWebService(service, nameof(GetTrialProductOptions), new object[]
        {
      webSessionID,
      username,
      program
        });

    public OrderProductOption_ServiceResponse OrderProductOption(
      long webSessionID,
      string username,
      long productOptionID) =>
        (OrderProductOption_ServiceResponse)HttpEngine.CallWebService(service, nameof(OrderProductOption), new object[]
        {
      webSessionID,
      username,
      productOptionID
        });
}
