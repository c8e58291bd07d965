/*
 * Runs a multi-page licence activation wizard and shows one page at a time inside PagePanel. Pages
 * are built once, in order, and each page's PropertyChanged event refreshes the buttons while that
 * page is showing. Next runs the current page's NextPage and the following page's PrepareToShow on
 * a background thread. It then marshals back to the UI thread to show the resulting page, or,
 * after the last page, to close with OK. Back switches pages at once on the UI thread without
 * calling into the pages. The licence reported by the selection page's event is exposed through
 * ActivatedLicence.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using Serilog;

using LorneLix.Licence.WinForms.Pages;

namespace LorneLix.Licence.WinForms
{
    public class ActivationDialog : Form
    {
        private readonly ILogger _logger = Log.ForContext<ActivationDialog>();
        /// <summary>
        /// The arguments are the 1-based step, the page count and the page name. For the second of
        /// four pages this gives "Step 2/4 " followed by that page's PageName.
        /// </summary>
        private const string StepFormatText = "Step {0}/{1} {2}";
        private const string ProductFormatText = "For The Software: {0} v{1}";

        /// <summary>
        /// The order of this list is the wizard sequence, and a page's index drives both the step
        /// label and Next/Back navigation.
        /// </summary>
        private List<IWizardPage> Pages;
        /// <summary>
        /// True while a background transition is running. SetButtonStates then disables both Next
        /// and Back, so a second transition cannot start.
        /// </summary>
        private bool InTransition = false;

        private const string transitionThreadName = "PageTranstionThread";
        /// <summary>
        /// Holds the most recently started transition thread so Dispose can stop it.
        /// </summary>
        private Thread transitionThread;

        private IContainer components;
        private Panel TopPanel;
        private Label lblStep;
        private PictureBox pbTopImage;
        private Label lblProductName;
        private Panel BottomPanel;
        private ProgressBar pbProgress;
        private Button btnCancel;
        private Button btnVisitOnline;
        private Button btnBack;
        private Button btnNext;
        private Panel PagePanel;
        private Label label1;
        private Label label2;
        private Panel panel1;

        public ActivationDialog(ILicenceActivator activator, string reason)
        {
            InitializeComponent();
            Application.EnableVisualStyles();

            this.Activator = activator;
            // Pages must exist before CurrentPage is set, because its setter reads Pages to build
            // the step label.
            CreatePages(reason);
            // Assigning the first page puts it in PagePanel, sets the step label and sets the
            // initial button states.
            this.CurrentPage = this.Pages[0];

            // Replaces the designer's placeholder text with the activator's program name and
            // version.
            lblProductName.Text = string.Format(ProductFormatText, activator.ProgramName, activator.ProgramVersion);
        }

        private ILicenceActivator Activator { get; set; }
        
        public LicenceInformation ActivatedLicence { get; private set; }

        private void CreatePages(string reason)
        {
            this.Pages = new List<IWizardPage>();
            // Pages are created in order of doing them:
            // - Welcome
            // - Login
            // - Licence Selection  (from User)
            // - Summary & Finalisation

            // Welcome Page
            WelcomePage welcomePage = new WelcomePage(Activator.ProgramName, reason);
            AddPage(welcomePage);

            // Login Page
            LoginPage loginPage = new LoginPage(Activator);
            AddPage(loginPage);

            // Selection Page
            SelectionPage selectionPage = new SelectionPage(Activator);
            selectionPage.LicenceActivated += selectionPage_LicenceActivated;
            AddPage(selectionPage);

            // Summary Page
            SummaryPage summaryPage = new SummaryPage(Activator);
            AddPage(summaryPage);
        }

        void selectionPage_LicenceActivated(object sender, EventArgs e)
        {
            // The licence is copied only when the event comes from a SelectionPage; any other
            // sender is ignored.
            var selectionPage = sender as SelectionPage;
            if (selectionPage != null)
            {
                this.ActivatedLicence = selectionPage.ActivatedLicence;
            }
        }

        private void AddPage(IWizardPage page)
        {
            // Attach to the property change event
            page.PropertyChanged += IWizardPage_PropertyChanged;

            this.Pages.Add(page);
        }

        void IWizardPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes raised by pages that are not showing are ignored. Their button state is
            // recomputed when they become current.
            if (this.CurrentPage == (sender as IWizardPage))
            {
                // Update the button state
                SetButtonStates();
            }
        }

        /// <summary>
        /// Rebuilds every button from the current page. Back also needs an index above 0, so it
        /// stays disabled on the first page whatever the page reports.
        /// </summary>
        void SetButtonStates()
        {
            IWizardPage currentPage = this.CurrentPage;
            int currentPageIndex = this.Pages.IndexOf(currentPage);

            // Back Button
            btnBack.Enabled = !this.InTransition && currentPageIndex > 0 && currentPage.CanMovePrevious;

            // Next Button
            btnNext.Enabled = !this.InTransition && currentPage.CanMoveNext;

            // Button Caption and Visibility
            btnNext.Text = currentPage.NextStepName;
            btnBack.Text = currentPage.PreviousStepName;

            // A page hides a button by returning a null or empty step name for it.
            btnNext.Visible = !string.IsNullOrEmpty(btnNext.Text);
            btnBack.Visible = !string.IsNullOrEmpty(btnBack.Text);

            btnCancel.Visible = currentPage.CanCancel;
        }

        /// <summary>
        /// Has no backing field: the current page is the first control in PagePanel, or null before
        /// the first assignment.
        /// </summary>
        private IWizardPage CurrentPage
        {
            get
            {
                IWizardPage page = null;
                if (this.PagePanel.Controls.Count > 0)
                {
                    page = this.PagePanel.Controls[0] as IWizardPage;
                }
                return page;
            }
            set
            {
                // Assigning the page that is already showing skips the control swap but still
                // refreshes the buttons below.
                if (value != this.CurrentPage)
                {
                    try
                    {
                        // Transition the page
                        Control page = (Control)value;

                        this.PagePanel.SuspendLayout();
                        this.PagePanel.Controls.Clear();
                        this.PagePanel.Controls.Add(page);
                        page.Dock = DockStyle.Fill;
                    }
                    finally
                    {
                        // The finally block resumes layout even if adding the page throws, so the
                        // panel does not stay suspended.
                        this.PagePanel.ResumeLayout();
                    }
                    this.lblStep.Text = string.Format(StepFormatText, this.Pages.IndexOf(value) + 1, this.Pages.Count, value.PageName);
                }
                SetButtonStates();
            }
        }

        private void StartPageTransistion(IWizardPage fromPage, IWizardPage toPage)
        {
            InTransition = true;
            // InTransition is set before SetButtonStates so both navigation buttons are disabled
            // while the page work runs.
            SetButtonStates();

            // Set the progress bar to busy
            pbProgress.Style = ProgressBarStyle.Blocks;
            pbProgress.Style = ProgressBarStyle.Marquee;
            pbProgress.Visible = true;
            this.UseWaitCursor = true;

            // Stat the thread
            this.transitionThread = new Thread(() => TransistionPage(fromPage, toPage))
            {
                IsBackground = true,
                Name = transitionThreadName
            };
            // The page work runs off the UI thread so the form keeps responding. IsBackground
            // stops this thread from keeping the process alive.
            this.transitionThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. It calls the page methods only and leaves every UI change to
        /// EndPageTransistion through Invoke.
        /// </summary>
        private void TransistionPage(IWizardPage fromPage, IWizardPage toPage)
        {
            IWizardPage pageToShow;
            bool stayOnPage = false;

            try
            {
                if (toPage != null)
                {
                    _logger.Information("Transitioning from licence page '{0}' to '{1}'", fromPage.PageName, toPage.PageName);
                    // Short-circuit: PrepareToShow runs only if NextPage returned true. For
                    // example, NextPage true and PrepareToShow false makes stayOnPage true, so the
                    // current page stays shown.
                    stayOnPage = !fromPage.NextPage() || !toPage.PrepareToShow(fromPage);
                }
                else
                {
                    _logger.Information("Transitioning from licence page '{0}'", fromPage.PageName);
                    // A null toPage means the current page is the last one, so only its NextPage
                    // is consulted.
                    stayOnPage = !fromPage.NextPage();
                }
            }
            catch (ThreadAbortException)
            {
                // Nothing to do
            }
            finally
            {
                // Chosen in finally so EndPageTransistion is always invoked and InTransition is
                // always cleared.
                pageToShow = stayOnPage ? fromPage : toPage;
                // Ensure the main thread does the invoke for the UI.
                this.Invoke((MethodInvoker)(() => EndPageTransistion(pageToShow)));
            }
        }

        /// <summary>
        /// Runs on the UI thread. InTransition is cleared before CurrentPage is assigned so the
        /// setter's SetButtonStates can enable the buttons again.
        /// </summary>
        private void EndPageTransistion(IWizardPage toPage)
        {
            this.InTransition = false;

            if (toPage == null)
            {
                // A null page means the wizard went past its last page, so the dialog closes with
                // OK.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                try
                {
                    this.CurrentPage = toPage;
                    // When the transition stayed on the same page, the setter only refreshes the
                    // buttons, and Shown is still called again on that page.
                    this.CurrentPage.Shown();
                }
                finally
                {
                    // Runs in finally so the busy bar and wait cursor are cleared even if Shown
                    // throws.
                    this.pbProgress.Visible = false;
                    this.UseWaitCursor = false;
                    ((Control)this.CurrentPage).UseWaitCursor = false;
                }
            }
        }

        private void MoveNextPage()
        {
            int currentPageIndex = this.Pages.IndexOf(this.CurrentPage);
            IWizardPage fromPage = this.Pages[currentPageIndex];
            IWizardPage toPage = null;

            // On the last page, for example index 3 of 4, toPage stays null and a successful
            // NextPage closes the dialog.
            if (currentPageIndex < this.Pages.Count - 1)
            {
                toPage = this.Pages[currentPageIndex + 1];
            }

            StartPageTransistion(fromPage, toPage);
        }

        private void MoveBackPage()
        {
            int currentPageIndex = this.Pages.IndexOf(this.CurrentPage);
            // Uses index - 1 and relies on Back being disabled on the first page, where the index
            // is 0.
            IWizardPage gotoPage = this.Pages[currentPageIndex - 1];

            this.CurrentPage = gotoPage;
            ((Control)this.CurrentPage).UseWaitCursor = false;
        }

        // Click Events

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
            _logger.Information("User clicked 'Visit lornelix Online' button");
            System.Diagnostics.Process.Start("http://www.lornelix.com/secure");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only logs. For a dialog shown with ShowDialog, the button's DialogResult.Cancel set
            // in InitializeComponent is what closes it.
            _logger.Information("User canceled licence activation dialog");
        }

        // overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();

                // Reads the field into a local once, then aborts any transition thread. Exceptions
                // from Abort are ignored.
                Thread thread = transitionThread;
                if (thread != null)
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch
                    {
                        // The thread want started!
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout. Docked controls are added with the Fill panel first, so the
        /// bottom and top controls claim their edges and PagePanel gets the space left over. The
        /// step and product label texts are placeholders that are overwritten at run time.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ActivationDialog));
            this.TopPanel = new Panel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.lblStep = new Label();
            this.pbTopImage = new PictureBox();
            this.lblProductName = new Label();
            this.BottomPanel = new Panel();
            this.panel1 = new Panel();
            this.btnCancel = new Button();
            this.btnVisitOnline = new Button();
            this.btnBack = new Button();
            this.btnNext = new Button();
            this.pbProgress = new ProgressBar();
            this.PagePanel = new Panel();
            this.TopPanel.SuspendLayout();
            ((ISupportInitialize)this.pbTopImage).BeginInit();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // TopPanel
            // 
            this.TopPanel.BackColor = SystemColors.Control;
            this.TopPanel.Controls.Add(this.label1);
            this.TopPanel.Controls.Add(this.label2);
            this.TopPanel.Controls.Add(this.lblStep);
            this.TopPanel.Controls.Add(this.pbTopImage);
            this.TopPanel.Controls.Add(this.lblProductName);
            this.TopPanel.Dock = DockStyle.Top;
            this.TopPanel.Location = new Point(0, 0);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new Size(583, 112);
            this.TopPanel.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.BackColor = Color.White;
            this.label1.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            this.label1.Location = new Point(124, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(375, 23);
            this.label1.TabIndex = 3;
            this.label1.Text = "lornelix Licence Activation";
            // 
            // label2
            // 
            this.label2.BackColor = Color.White;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new Point(94, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(405, 24);
            this.label2.TabIndex = 4;
            this.label2.Text = "For clarity, convenience and cost-effectiveness of energy market information";
            // 
            // lblStep
            // 
            this.lblStep.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblStep.Location = new Point(8, 88);
            this.lblStep.Name = "lblStep";
            this.lblStep.Size = new Size(432, 23);
            this.lblStep.TabIndex = 2;
            this.lblStep.Text = "STEP {0}/{1} {2}";
            // 
            // pbTopImage
            // 
            this.pbTopImage.BackColor = Color.White;
            this.pbTopImage.Dock = DockStyle.Top;
            this.pbTopImage.Image = ((Image)(resources.GetObject("pbTopImage.Image")));
            this.pbTopImage.Location = new Point(0, 0);
            this.pbTopImage.Name = "pbTopImage";
            this.pbTopImage.Size = new Size(583, 56);
            this.pbTopImage.TabIndex = 0;
            this.pbTopImage.TabStop = false;
            // 
            // lblProductName
            // 
            this.lblProductName.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblProductName.Location = new Point(8, 64);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Size = new Size(572, 23);
            this.lblProductName.TabIndex = 1;
            this.lblProductName.Text = ProductFormatText;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.panel1);
            this.BottomPanel.Controls.Add(this.btnCancel);
            this.BottomPanel.Controls.Add(this.btnVisitOnline);
            this.BottomPanel.Controls.Add(this.btnBack);
            this.BottomPanel.Controls.Add(this.btnNext);
            this.BottomPanel.Dock = DockStyle.Bottom;
            this.BottomPanel.Location = new Point(0, 425);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new Size(583, 41);
            this.BottomPanel.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.Black;
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(583, 1);
            this.panel1.TabIndex = 31;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(497, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 20;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnVisitOnline
            // 
            this.btnVisitOnline.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnVisitOnline.Location = new Point(5, 9);
            this.btnVisitOnline.Name = "btnVisitOnline";
            this.btnVisitOnline.Size = new Size(144, 23);
            this.btnVisitOnline.TabIndex = 30;
            this.btnVisitOnline.TabStop = false;
            this.btnVisitOnline.Text = "&Visit lornelix On-Line";
            this.btnVisitOnline.Click += new EventHandler(this.btnVisitOnline_Click);
            // 
            // btnBack
            // 
            this.btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnBack.Enabled = false;
            this.btnBack.Location = new Point(335, 9);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(75, 23);
            this.btnBack.TabIndex = 0;
            this.btnBack.Text = "< &Back";
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.Location = new Point(416, 9);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(75, 23);
            this.btnNext.TabIndex = 10;
            this.btnNext.Text = "&Next >";
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // pbProgress
            // 
            this.pbProgress.Dock = DockStyle.Bottom;
            this.pbProgress.Location = new Point(0, 404);
            this.pbProgress.Margin = new Padding(20);
            this.pbProgress.MarqueeAnimationSpeed = 20;
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new Size(583, 21);
            this.pbProgress.Style = ProgressBarStyle.Marquee;
            this.pbProgress.TabIndex = 3;
            this.pbProgress.Visible = false;
            // 
            // PagePanel
            // 
            this.PagePanel.Dock = DockStyle.Fill;
            this.PagePanel.Location = new Point(0, 112);
            this.PagePanel.Name = "PagePanel";
            this.PagePanel.Padding = new Padding(5, 0, 0, 0);
            this.PagePanel.Size = new Size(583, 292);
            this.PagePanel.TabIndex = 0;
            // 
            // ActivationDialog
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(583, 466);
            this.Controls.Add(this.PagePanel);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.TopPanel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new Size(540, 500);
            this.Name = "ActivationDialog";
            this.Text = "Licence Activation";
            this.TopPanel.ResumeLayout(false);
            ((ISupportInitialize)this.pbTopImage).EndInit();
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
