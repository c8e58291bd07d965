using System.Threading.Tasks;
using System.Threading;

namespace LorneLix.Licence
{
    /// <summary>
    /// Input provider to use if  you never intend to ask the user for input
    /// </summary>
    public class NullInputProvider : IInputProvider
    {
        /// <summary>
        /// Returns null
        /// </summary>
        /// <param name="activator">The <see cref="ILicenceActivator"/> channels into the licence service</param>
        /// <param name="reason">A descriptive reason why selecting a licence is required</param>
        /// <returns>The <see cref="LicenceInformation"/> for the chosen licence or null</returns>

        public LicenceInformation SelectLicence(ILicenceActivator activator, string reason)
        {
            // LicenceManager treats null as the user cancelling. With this provider, Startup
            // returns false whenever there is no valid local licence or the check fails, and a
            // failed monitor restart raises LicenceFailure without asking anyone.
            return null;
        }

        /// <summary>
        /// Returns a completed task with a null result
        /// </summary>
        /// <param name="activator">The <see cref="ILicenceActivator"/> channels into the licence service</param>
        /// <param name="reason">A descriptive reason why selecting a licence is required</param>
        /// <param name="cancellationToken">Cancellation Token to use for async operation</param>
        /// <returns>The <see cref="LicenceInformation"/> for the chosen licence or null</returns>
        public Task<LicenceInformation> SelectLicenceAsync(ILicenceActivator activator, string reason, CancellationToken cancellationToken)
        {
            // Completes synchronously and never observes cancellationToken.
            return Task.FromResult((LicenceInformation)null);
        }
    }
}
