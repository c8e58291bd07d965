/*
 * Runs a licence activation wizard that shows one page at a time from an ordered list: welcome,
 * login, selection and summary. Next runs the current page's NextPage and the following page's
 * PrepareToShow on a background thread, with the buttons disabled meanwhile. The result comes back
 * to the UI thread through Invoke. The wizard then shows the new page, or stays on the old one if
 * either step fails. Moving past the last page closes the form with OK, while Back switches pages
 * at once with no background work. The licence is captured from the selection page's
 * LicenceActivated event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using lornelix.Diagnostics;
using lornelix.Licence.Winforms.Pages;

namespace lornelix.Licence.Winforms
{
    public partial class ActivationDialog : Form
    {
        /// <summary>
        /// The list order sets both the navigation sequence and the step numbers on lblStep.
        /// </summary>
        private List<IWizardPage> Pages;
        /// <summary>
        /// True while the worker thread runs, so SetButtonStates keeps Back and Next disabled.
        /// </summary>
        private bool InTransition = false;

        /// <summary>
        /// For the second of four pages this gives "Step 2/4 " followed by that page's PageName.
        /// </summary>
        private const string StepFormatText = "Step {0}/{1} {2}";
        private const string ProductFormatText = "For The Software: {0} v{1}";

        public ActivationDialog(ILicenceActivator activator, string reason)
        {
            InitializeComponent();

            Application.EnableVisualStyles();

            // Must be set before CreatePages, because each page is constructed with the activator.
            Activator = activator;
            CreatePages(reason);

            // The setter puts the welcome page in PagePanel and sets the step label and the
            // buttons.
            CurrentPage = Pages[0];

            lblProductName.Text = string.Format(ActivationDialog.ProductFormatText, activator.ProgramName, activator.ProgramVersion);
        }

        private ILicenceActivator Activator { get; set; }

        public LicenceInformation ActivatedLicence { get; private set; }

        private void CreatePages(string reason)
        {
            Pages = new List<IWizardPage>();

            WelcomePage welcomePage = new WelcomePage(Activator.ProgramName, reason);
            this.AddPage(welcomePage);

            LoginPage loginPage = new LoginPage(Activator);
            this.AddPage(loginPage);

            SelectionPage activateLicencePage = new SelectionPage(Activator);
            // Only this page feeds ActivatedLicence, which stays null unless the event fires.
            activateLicencePage.LicenceActivated += this.selectionPage_LicenceActivated;
            this.AddPage(activateLicencePage);

            SummaryPage summaryPage = new SummaryPage(Activator);
            this.AddPage(summaryPage);
        }

        private void selectionPage_LicenceActivated(object sender, EventArgs e)
        {
            SelectionPage page = sender as SelectionPage;
            if (page != null)
            {
                this.ActivatedLicence = page.ActivatedLicence;
            }
        }

        private void AddPage(IWizardPage page)
        {
            // Every page reports to one handler, which filters out pages that are not showing.
            page.PropertyChanged += this.IWizardPage_PropertyChanged;
            Pages.Add(page);
        }

        #region Event Handlers

        private void IWizardPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes from hidden pages are ignored; the CurrentPage setter refreshes the buttons
            // anyway when a page is shown.
            if (this.CurrentPage == sender as IWizardPage)
            {
                this.SetButtonStates();
            }
        }

        #endregion

        #region Page Navigation

        private void SetButtonStates()
        {
            IWizardPage currentPage = this.CurrentPage;
            int pageIndex = Pages.IndexOf(currentPage);

            // The index check keeps Back disabled on the first page, whatever that page reports.
            btnBack.Enabled = !InTransition && pageIndex > 0 && currentPage.CanMovePrevious;
            btnNext.Enabled = !InTransition && currentPage.CanMoveNext;

            btnNext.Text = currentPage.NextStepName;
            btnBack.Text = currentPage.PreviousStepName;

            // A page hides a button by returning an empty step name.
            btnNext.Visible = !string.IsNullOrEmpty(btnNext.Text);
            btnBack.Visible = !string.IsNullOrEmpty(btnBack.Text);

            btnCancel.Visible = currentPage.CanCancel;
        }

        /// <summary>
        /// No separate field is kept: the current page is the first control in PagePanel, or null
        /// when the panel is empty.
        /// </summary>
        private IWizardPage CurrentPage
        {
            get
            {
                IWizardPage result = null;
                if (this.PagePanel.Controls.Count > 0)
                {
                    result = this.PagePanel.Controls[0] as IWizardPage;
                }
                return result;
            }
            set
            {
                // Assigning the page already shown skips the swap but still refreshes the buttons.
                // After a failed step, EndPageTransistion relies on this to re-enable them.
                if (value != this.CurrentPage)
                {
                    try
                    {
                        Control controlToShow = (Control)value;

                        this.PagePanel.SuspendLayout();
                        this.PagePanel.Controls.Clear();
                        this.PagePanel.Controls.Add(controlToShow);

                        controlToShow.Dock = DockStyle.Fill;
                    }
                    finally
                    {
                        this.PagePanel.ResumeLayout();
                    }

                    // The step number is the one-based position in Pages.
                    lblStep.Text = string.Format(StepFormatText, Pages.IndexOf(value) + 1, Pages.Count, value.PageName);
                }

                this.SetButtonStates();
            }
        }

        private void StartPageTransistion(IWizardPage fromPage, IWizardPage toPage)
        {
            InTransition = true;
            SetButtonStates();
            pbProgress.Style = ProgressBarStyle.Blocks;
            pbProgress.Style = ProgressBarStyle.Marquee;
            pbProgress.Visible = true;
            this.UseWaitCursor = true;

            // IsBackground means this thread will not keep the process alive after the UI exits.
            transitionThread = new Thread(() => TransistionPage(fromPage, toPage));
            transitionThread.IsBackground = true;
            transitionThread.Name = transitionThreadName;
            transitionThread.Start();
        }

        private const string transitionThreadName = "PageTranstionThread";
        private Thread transitionThread;

        /// <summary>
        /// Runs on the worker thread. A null toPage means the last page is being left, so only
        /// NextPage runs. Because of the short-circuit, PrepareToShow is skipped when NextPage
        /// returns false.
        /// </summary>
        private void TransistionPage(IWizardPage fromPage, IWizardPage toPage)
        {
            bool fail = false;

            try
            {
                if (toPage != null)
                {
                    GLog.Info("Transitioning from licence page '{0}' to '{1}'", fromPage.PageName, toPage.PageName);
                    fail = !fromPage.NextPage() || !toPage.PrepareToShow(fromPage);
                }
                else
                {
                    GLog.Info("Transitioning from licence page '{0}'", fromPage.PageName);
                    fail = !fromPage.NextPage();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // If the login page's NextPage returns false, the login page is shown again and
                // the user can retry.
                IWizardPage pageToShow = fail ? fromPage : toPage;
                // Invoke runs the ending on the UI thread and blocks this thread until it
                // finishes.
                this.Invoke(new MethodInvoker(() => this.EndPageTransistion(pageToShow)));
            }
        }

        /// <summary>
        /// Clears InTransition before the page is set, so the setter's SetButtonStates call can
        /// enable the buttons.
        /// </summary>
        private void EndPageTransistion(IWizardPage toPage)
        {
            InTransition = false;

            if (toPage == null)
            {
                // Null means the final page completed, so the wizard ends successfully.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                try
                {
                    this.CurrentPage = toPage;
                    // Shown is called only after the page has been placed in the panel.
                    this.CurrentPage.Shown();
                }
                finally
                {
                    // The progress bar and wait cursor are cleared even if Shown throws.
                    pbProgress.Visible = false;
                    this.UseWaitCursor = false;
                    ((Control)this.CurrentPage).UseWaitCursor = false;
                }
            }
        }

        private void MoveNextPage()
        {
            int index = Pages.IndexOf(CurrentPage);

            IWizardPage currentPage = Pages[index];
            IWizardPage nextPage = null;

            // On the last page nextPage stays null, which makes the transition finish the dialog.
            if (index < (Pages.Count - 1))
            {
                nextPage = Pages[index + 1];
            }

            StartPageTransistion(currentPage, nextPage);
        }

        private void MoveBackPage()
        {
            int index = Pages.IndexOf(CurrentPage);
            // Relies on Back being enabled only when the index is above zero.
            IWizardPage prevPage = Pages[index - 1];

            // Back does not call any page hook, unlike Next.
            this.CurrentPage = prevPage;

            ((Control)this.CurrentPage).UseWaitCursor = false;
        }

        #endregion

        private void btnNext_Click(object sender, EventArgs e)
        {
            MoveNextPage();
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            MoveBackPage();
        }

        private void btnVisitOnline_Click(object sender, EventArgs e)
        {
            GLog.Info("User clicked 'Visit lornelix Online' button");
            Process.Start(@"http://www.lornelix.example/secure");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The form closes because the designer sets this button's DialogResult to Cancel.
            GLog.Info("User canceled licence activation dialog");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();

                // Aborting the worker thread lands in the ThreadAbortException catch in
                // TransistionPage.
                Thread thread = this.transitionThread;
                if (thread != null)
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch
                    {
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
