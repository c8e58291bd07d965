using System.Threading;
using System.Threading.Tasks;

namespace LorneLix.Licence
{
    /// <summary>
    /// Asks the user for a licence; a null result means none was chosen.
    /// </summary>
    public interface IInputProvider
    {
        LicenceInformation SelectLicence(ILicenceActivator activator, string reason);

        Task<LicenceInformation> SelectLicenceAsync(ILicenceActivator activator, string reason, CancellationToken cancellationToken);
    }
}
