using System.Drawing;
using System.Windows.Forms;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// Last step: shows the licence that was activated; Finish closes the dialog.
    /// </summary>
    public class SummaryPage : WizardPage
    {
        private readonly Label lblSummary;

        public SummaryPage(ILicenceActivator activator)
            : base(string.Format("{0} is now licensed on this computer.", activator.ProgramName))
        {
            this.lblSummary = new Label { Name = "lblSummary", Location = new Point(8, 72), Size = new Size(560, 120), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            this.Controls.Add(this.lblSummary);
        }

        public override string PageName => "Summary";

        /// <summary>
        /// Once a licence is activated there is no going back or cancelling.
        /// </summary>
        public override bool CanMovePrevious => false;

        public override bool CanCancel => false;

        public override string NextStepName => "&Finish";

        public override string PreviousStepName => null;

        public override bool PrepareToShow(IWizardPage previousPage)
        {
            var licence = (previousPage as SelectionPage)?.ActivatedLicence;
            // False when not reached from SelectionPage with an activated licence, so the dialog
            // stays on the previous page.
            if (licence == null)
            {
                return false;
            }

            // The \r\n breaks split the label into four lines; {3:d} is the short date of the
            // current culture.
            var text = string.Format("Licence: {0}\r\nProduct: {1}\r\nRegistered to: {2}\r\nExpires: {3:d}",
                licence.Licence.Name, licence.Licence.Product?.Name, licence.grID.UserName, licence.Licence.ExpiryDate);
            OnUiThread(() => this.lblSummary.Text = text);
            return true;
        }
    }
}
