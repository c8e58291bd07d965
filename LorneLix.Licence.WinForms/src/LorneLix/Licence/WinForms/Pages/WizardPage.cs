using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LorneLix.Licence.WinForms.Pages
{
    /// <summary>
    /// What the four pages share: the PropertyChanged plumbing, the usual captions, a heading, and a
    /// message line that may be written from the transition thread.
    /// </summary>
    public abstract class WizardPage : UserControl, IWizardPage
    {
        protected readonly Label lblHeading;
        protected readonly Label lblMessage;

        protected WizardPage(string heading)
        {
            this.lblHeading = new Label { Name = "lblHeading", Text = heading, Location = new Point(8, 8), Size = new Size(560, 60), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            // Shows errors from NextPage and short notes; the pages clear it at the start of each
            // NextPage.
            this.lblMessage = new Label { Name = "lblMessage", ForeColor = Color.DarkRed, Location = new Point(8, 200), Size = new Size(560, 80), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            this.Controls.Add(this.lblHeading);
            this.Controls.Add(this.lblMessage);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string PageName { get; }

        /// <summary>
        /// The defaults allow every move; pages override only what they restrict or rename.
        /// </summary>
        public virtual bool CanMoveNext => true;

        public virtual bool CanMovePrevious => true;

        public virtual bool CanCancel => true;

        public virtual string NextStepName => "&Next >";

        public virtual string PreviousStepName => "< &Back";

        public virtual bool NextPage() => true;

        public virtual bool PrepareToShow(IWizardPage previousPage) => true;

        public virtual void Shown()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised on whichever thread changed the value; the text and selection handlers that
            // call it run on the UI thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs the action on the UI thread, waiting for it.
        /// </summary>
        protected void OnUiThread(Action action)
        {
            // InvokeRequired is false while the handle does not exist yet, and the action then
            // runs on the calling thread.
            if (this.InvokeRequired)
            {
                // Invoke blocks the transition thread until the UI thread has run the action, and
                // an exception from the action is thrown back to this caller.
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        protected void ShowMessage(string message)
        {
            // Callable from the transition thread; the label itself is set on the UI thread.
            OnUiThread(() => this.lblMessage.Text = message);
        }
    }
}
