/*
 * Implements IInputProvider by showing an ActivationDialog parented to Owner. The synchronous form
 * shows the dialog modally and returns the licence when it closes. The asynchronous form shows it
 * modelessly and returns a task completed from its FormClosed event.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace LorneLix.Licence.WinForms
{
    public class LicenceUI : IInputProvider
    {
        public LicenceUI(IWin32Window owner)
        {
            this.Owner = owner;
        }

        public IWin32Window Owner { get; set; }

        #region IInputProvider Members

        public LicenceInformation SelectLicence(ILicenceActivator activator, string reason)
        {
            LicenceInformation licence = null;

            using (var dialog = new ActivationDialog(activator, reason))
            {
                dialog.ShowDialog(this.Owner);
                // Null when the dialog closed before any licence was activated.
                licence = dialog.ActivatedLicence;
            }

            return licence;
        }

        public Task<LicenceInformation>   SelectLicenceAsync(ILicenceActivator activator, string reason, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<LicenceInformation>();
            ActivationDialog activationDialog;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                activationDialog = new ActivationDialog(activator, reason);
                // Cancelling the token closes the dialog, which raises FormClosed and ends the
                // task as cancelled.
                cancellationToken.Register(() => { activationDialog?.Close(); });

                activationDialog.FormClosed += (s,e) =>
                {
                    // The token is checked at close time, so cancellation wins even if a licence
                    // was activated before the close.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled(cancellationToken);
                    }
                    else
                    {
                        tcs.TrySetResult(activationDialog.ActivatedLicence);
                    }
                    // A modeless dialog is disposed here when it closes.
                    activationDialog?.Dispose();

                };
                activationDialog?.Show(this.Owner);
            }
            catch(OperationCanceledException ocex)
            {
                // A token cancelled before the call gives an already cancelled task, and no dialog
                // is shown.
                tcs.TrySetCanceled(ocex.CancellationToken);
            }
            catch(Exception ex)
            {
                tcs.TrySetException(ex);
            }

            // Returns at once. The caller's UI message loop must keep running for the dialog to be
            // used and closed.
            return tcs.Task;
        }
        #endregion
    }
}
