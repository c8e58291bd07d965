/*
 * Meets IInputProvider by showing the activation wizard modally over Owner. It returns the licence
 * the selection page reported, or null if none was activated.
 */
using System.Windows.Forms;
using lornelix.Diagnostics;
using lornelix.Licence.Winforms.Pages;

namespace lornelix.Licence.Winforms
{
    public class LicenceUI : IInputProvider
    {
        public LicenceUI(IWin32Window owner)
        {
            this.Owner = owner;
        }

        public IWin32Window Owner { get; set; }

        public LicenceInformation SelectLicence(ILicenceActivator activator, string reason)
        {
            ActivationDialog activationDialog = new ActivationDialog(activator, reason);
            activationDialog.ShowDialog(this.Owner);

            return activationDialog.ActivatedLicence;
        }
    }
}
