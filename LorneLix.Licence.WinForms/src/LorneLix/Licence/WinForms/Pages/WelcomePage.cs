using System.Drawing;
using System.Windows.Forms;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// First step: says why a licence is needed.
    /// </summary>
    public class WelcomePage : WizardPage
    {
        public WelcomePage(string programName, string reason)
            : base(string.Format("Welcome. {0} needs an activated licence to run on this computer.", programName))
        {
            // The reason is shown exactly as the caller gave it.
            var lblReason = new Label { Name = "lblReason", Text = reason, Location = new Point(8, 72), Size = new Size(560, 80), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var lblNext = new Label { Text = "Press Next to log in with your account and choose a licence or a trial.", Location = new Point(8, 160), Size = new Size(560, 30) };
            this.Controls.Add(lblReason);
            this.Controls.Add(lblNext);
        }

        public override string PageName => "Welcome";

        /// <summary>
        /// First page, so no Back; Next stays enabled because nothing here needs input.
        /// </summary>
        public override bool CanMovePrevious => false;
    }
}
