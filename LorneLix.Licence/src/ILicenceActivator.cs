using System;
using System.Collections.Generic;

namespace LorneLix.Licence
{
    /// <summary>
    /// What an <see cref="IInputProvider"/> may ask of the licence service while the user chooses a licence.
    /// </summary>
    public interface ILicenceActivator
    {
        string ProgramName { get; }

        string ProgramVersion { get; }

        IEnumerable<LicenceInfo> GetLicences(string username, string password);

        IEnumerable<ProductOption> GetTrialProductOptions(string username);

        LicenceInformation ActivateExistingLicence(string userName, Int64 licenceId);

        LicenceInformation ActivateNewLicence(string userName, Int64 productId);
    }
}
