/*
 * Shows the progress of a data service update in a Windows Forms control: a status line and a tree
 * of nodes addressed by colon-separated tags such as "A:B:C", each node showing its tag and latest
 * message in black, or red for errors. Updater messages arrive through iUpdater_UpdaterMessage,
 * which moves itself onto the UI thread and then sets the status text, sets or adds a node
 * (creating any missing ancestors), or schedules a node for removal. Removal is deferred:
 * RemoveNode only records a timestamp, and cleanUp_Timer_Tick, run every minute, drops nodes whose
 * request is more than thirty minutes old. Two buttons raise events asking the owner to reprocess
 * or ignore failed files.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

#endregion Using Directives

namespace lornelix.UpdateEngine.DataService
{
    public class DataServiceUpdater_Interface : UpdaterInterface
    {
        #region Designer Variables

        private System.Windows.Forms.TreeView files_TreeView;
        private System.Windows.Forms.Panel leftBanner_Panel;
        private System.Windows.Forms.ImageList files_ImageList;
        /// <summary>
        /// Ticks every 60000 ms (one minute) on the UI thread and drives the deferred node removal.
        /// </summary>
        private System.Windows.Forms.Timer cleanUp_Timer;
        private System.Windows.Forms.Panel ignoreFailedFiles_Panel;
        private System.Windows.Forms.Button ignoreProcessFailed_Button;
        private System.Windows.Forms.Panel forceFailedFiles_Panel;
        private System.Windows.Forms.Button forceProcessFailed_Button;
        private System.Windows.Forms.Panel bottomBanner_Panel;
        private System.Windows.Forms.PictureBox topBanner_PictureBox;
        private System.Windows.Forms.Panel body_Panel;
        private System.Windows.Forms.Panel status_Panel;
        private System.Windows.Forms.Label status_Label;
        private System.Windows.Forms.Label statusTitle_Label;
        private System.Windows.Forms.Panel files_Panel;
        private System.Windows.Forms.Label filesTitle_Label;
        private System.ComponentModel.IContainer components;

        #endregion Designer Variables

        #region Constructor

        /// <summary>
        /// CreateControl forces the window handle to exist now, so InvokeRequired and BeginInvoke
        /// can marshal calls from other threads even before the control is shown.
        /// </summary>
        public DataServiceUpdater_Interface()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            //
            // Ensure that the window handle gets created now
            //
            CreateControl();

            // The designer has already enabled cleanUp_Timer, but its first tick is a minute away
            // and arrives through the message loop, so nodesToRemove exists before
            // cleanUp_Timer_Tick reads it.
            nodeSyncRoot = new object();
            nodesToRemove = new StringDictionary();
        }

        #endregion Constructor

        #region Finalize / Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion Finalize / Dispose

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DataServiceUpdater_Interface));
            this.files_ImageList = new System.Windows.Forms.ImageList(this.components);
            this.leftBanner_Panel = new System.Windows.Forms.Panel();
            this.topBanner_PictureBox = new System.Windows.Forms.PictureBox();
            this.cleanUp_Timer = new System.Windows.Forms.Timer(this.components);
            this.bottomBanner_Panel = new System.Windows.Forms.Panel();
            this.forceFailedFiles_Panel = new System.Windows.Forms.Panel();
            this.forceProcessFailed_Button = new System.Windows.Forms.Button();
            this.ignoreFailedFiles_Panel = new System.Windows.Forms.Panel();
            this.ignoreProcessFailed_Button = new System.Windows.Forms.Button();
            this.body_Panel = new System.Windows.Forms.Panel();
            this.files_Panel = new System.Windows.Forms.Panel();
            this.files_TreeView = new System.Windows.Forms.TreeView();
            this.filesTitle_Label = new System.Windows.Forms.Label();
            this.status_Panel = new System.Windows.Forms.Panel();
            this.status_Label = new System.Windows.Forms.Label();
            this.statusTitle_Label = new System.Windows.Forms.Label();
            this.bottomBanner_Panel.SuspendLayout();
            this.forceFailedFiles_Panel.SuspendLayout();
            this.ignoreFailedFiles_Panel.SuspendLayout();
            this.body_Panel.SuspendLayout();
            this.files_Panel.SuspendLayout();
            this.status_Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // files_ImageList
            // 
            this.files_ImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.files_ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("files_ImageList.ImageStream")));
            this.files_ImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // leftBanner_Panel
            // 
            this.leftBanner_Panel.BackColor = System.Drawing.Color.Black;
            this.leftBanner_Panel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftBanner_Panel.Location = new System.Drawing.Point(0, 50);
            this.leftBanner_Panel.Name = "leftBanner_Panel";
            this.leftBanner_Panel.Size = new System.Drawing.Size(29, 556);
            this.leftBanner_Panel.TabIndex = 2;
            // 
            // topBanner_PictureBox
            // 
            this.topBanner_PictureBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.topBanner_PictureBox.Image = ((System.Drawing.Image)(resources.GetObject("topBanner_PictureBox.Image")));
            this.topBanner_PictureBox.Location = new System.Drawing.Point(0, 0);
            this.topBanner_PictureBox.Name = "topBanner_PictureBox";
            this.topBanner_PictureBox.Size = new System.Drawing.Size(805, 50);
            this.topBanner_PictureBox.TabIndex = 3;
            this.topBanner_PictureBox.TabStop = false;
            // 
            // cleanUp_Timer
            // 
            this.cleanUp_Timer.Enabled = true;
            this.cleanUp_Timer.Interval = 60000;
            this.cleanUp_Timer.Tick += new System.EventHandler(this.cleanUp_Timer_Tick);
            // 
            // bottomBanner_Panel
            // 
            this.bottomBanner_Panel.BackColor = System.Drawing.Color.Black;
            this.bottomBanner_Panel.Controls.Add(this.forceFailedFiles_Panel);
            this.bottomBanner_Panel.Controls.Add(this.ignoreFailedFiles_Panel);
            this.bottomBanner_Panel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomBanner_Panel.Location = new System.Drawing.Point(0, 606);
            this.bottomBanner_Panel.Name = "bottomBanner_Panel";
            this.bottomBanner_Panel.Padding = new System.Windows.Forms.Padding(3);
            this.bottomBanner_Panel.Size = new System.Drawing.Size(805, 29);
            this.bottomBanner_Panel.TabIndex = 4;
            // 
            // forceFailedFiles_Panel
            // 
            this.forceFailedFiles_Panel.BackColor = System.Drawing.Color.Black;
            this.forceFailedFiles_Panel.Controls.Add(this.forceProcessFailed_Button);
            this.forceFailedFiles_Panel.Dock = System.Windows.Forms.DockStyle.Right;
            this.forceFailedFiles_Panel.Location = new System.Drawing.Point(502, 3);
            this.forceFailedFiles_Panel.Name = "forceFailedFiles_Panel";
            this.forceFailedFiles_Panel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.forceFailedFiles_Panel.Size = new System.Drawing.Size(150, 23);
            this.forceFailedFiles_Panel.TabIndex = 8;
            // 
            // forceProcessFailed_Button
            // 
            this.forceProcessFailed_Button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.forceProcessFailed_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.forceProcessFailed_Button.ForeColor = System.Drawing.Color.White;
            this.forceProcessFailed_Button.Location = new System.Drawing.Point(5, 0);
            this.forceProcessFailed_Button.Name = "forceProcessFailed_Button";
            this.forceProcessFailed_Button.Size = new System.Drawing.Size(145, 23);
            this.forceProcessFailed_Button.TabIndex = 6;
            this.forceProcessFailed_Button.Text = "Reprocess Failed Files";
            this.forceProcessFailed_Button.Visible = false;
            this.forceProcessFailed_Button.Click += new System.EventHandler(this.forceProcessFailed_Button_Click);
            // 
            // ignoreFailedFiles_Panel
            // 
            this.ignoreFailedFiles_Panel.BackColor = System.Drawing.Color.Black;
            this.ignoreFailedFiles_Panel.Controls.Add(this.ignoreProcessFailed_Button);
            this.ignoreFailedFiles_Panel.Dock = System.Windows.Forms.DockStyle.Right;
            this.ignoreFailedFiles_Panel.Location = new System.Drawing.Point(652, 3);
            this.ignoreFailedFiles_Panel.Name = "ignoreFailedFiles_Panel";
            this.ignoreFailedFiles_Panel.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.ignoreFailedFiles_Panel.Size = new System.Drawing.Size(150, 23);
            this.ignoreFailedFiles_Panel.TabIndex = 7;
            // 
            // ignoreProcessFailed_Button
            // 
            this.ignoreProcessFailed_Button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ignoreProcessFailed_Button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ignoreProcessFailed_Button.ForeColor = System.Drawing.Color.White;
            this.ignoreProcessFailed_Button.Location = new System.Drawing.Point(5, 0);
            this.ignoreProcessFailed_Button.Name = "ignoreProcessFailed_Button";
            this.ignoreProcessFailed_Button.Size = new System.Drawing.Size(145, 23);
            this.ignoreProcessFailed_Button.TabIndex = 6;
            this.ignoreProcessFailed_Button.Text = "Ignore Failed Files";
            this.ignoreProcessFailed_Button.Visible = false;
            this.ignoreProcessFailed_Button.Click += new System.EventHandler(this.ignoreProcessFailed_Button_Click);
            // 
            // body_Panel
            // 
            this.body_Panel.Controls.Add(this.files_Panel);
            this.body_Panel.Controls.Add(this.status_Panel);
            this.body_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.body_Panel.Location = new System.Drawing.Point(29, 50);
            this.body_Panel.Name = "body_Panel";
            this.body_Panel.Size = new System.Drawing.Size(776, 556);
            this.body_Panel.TabIndex = 1;
            // 
            // files_Panel
            // 
            this.files_Panel.Controls.Add(this.files_TreeView);
            this.files_Panel.Controls.Add(this.filesTitle_Label);
            this.files_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.files_Panel.Location = new System.Drawing.Point(0, 44);
            this.files_Panel.Name = "files_Panel";
            this.files_Panel.Size = new System.Drawing.Size(776, 512);
            this.files_Panel.TabIndex = 8;
            // 
            // files_TreeView
            // 
            this.files_TreeView.BackColor = System.Drawing.Color.White;
            this.files_TreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.files_TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.files_TreeView.ForeColor = System.Drawing.Color.Black;
            this.files_TreeView.ImageList = this.files_ImageList;
            this.files_TreeView.Indent = 20;
            this.files_TreeView.ItemHeight = 20;
            this.files_TreeView.Location = new System.Drawing.Point(0, 17);
            this.files_TreeView.Name = "files_TreeView";
            this.files_TreeView.Size = new System.Drawing.Size(776, 495);
            this.files_TreeView.Sorted = true;
            this.files_TreeView.TabIndex = 8;
            // 
            // filesTitle_Label
            // 
            this.filesTitle_Label.BackColor = System.Drawing.Color.Black;
            this.filesTitle_Label.Dock = System.Windows.Forms.DockStyle.Top;
            this.filesTitle_Label.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.filesTitle_Label.ForeColor = System.Drawing.Color.White;
            this.filesTitle_Label.Location = new System.Drawing.Point(0, 0);
            this.filesTitle_Label.Name = "filesTitle_Label";
            this.filesTitle_Label.Size = new System.Drawing.Size(776, 17);
            this.filesTitle_Label.TabIndex = 9;
            this.filesTitle_Label.Text = "Data Files Status";
            this.filesTitle_Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // status_Panel
            // 
            this.status_Panel.Controls.Add(this.status_Label);
            this.status_Panel.Controls.Add(this.statusTitle_Label);
            this.status_Panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.status_Panel.Location = new System.Drawing.Point(0, 0);
            this.status_Panel.Name = "status_Panel";
            this.status_Panel.Size = new System.Drawing.Size(776, 44);
            this.status_Panel.TabIndex = 6;
            // 
            // status_Label
            // 
            this.status_Label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.status_Label.Location = new System.Drawing.Point(0, 17);
            this.status_Label.Name = "status_Label";
            this.status_Label.Size = new System.Drawing.Size(776, 27);
            this.status_Label.TabIndex = 0;
            // 
            // statusTitle_Label
            // 
            this.statusTitle_Label.BackColor = System.Drawing.Color.Black;
            this.statusTitle_Label.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusTitle_Label.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusTitle_Label.ForeColor = System.Drawing.Color.White;
            this.statusTitle_Label.Location = new System.Drawing.Point(0, 0);
            this.statusTitle_Label.Name = "statusTitle_Label";
            this.statusTitle_Label.Size = new System.Drawing.Size(776, 17);
            this.statusTitle_Label.TabIndex = 1;
            this.statusTitle_Label.Text = "Data Service Status";
            this.statusTitle_Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // DataServiceUpdater_Interface
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.body_Panel);
            this.Controls.Add(this.leftBanner_Panel);
            this.Controls.Add(this.topBanner_PictureBox);
            this.Controls.Add(this.bottomBanner_Panel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "DataServiceUpdater_Interface";
            this.Size = new System.Drawing.Size(805, 635);
            this.bottomBanner_Panel.ResumeLayout(false);
            this.forceFailedFiles_Panel.ResumeLayout(false);
            this.ignoreFailedFiles_Panel.ResumeLayout(false);
            this.body_Panel.ResumeLayout(false);
            this.files_Panel.ResumeLayout(false);
            this.status_Panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Component Designer generated code

        #region Public Updater Functions

        internal void SetStatus(string status)
        {
            status_Label.Text = status;
        }

        /// <summary>
        /// Joins the parts with tagSeparator into a hierarchical tag, e.g. {"Data", "File1"} gives
        /// "Data:File1"; an empty array gives an empty string. A part that itself contains the
        /// separator throws ArgumentOutOfRangeException, because it would add a false level to the
        /// hierarchy.
        /// </summary>
        internal string BuildNodeTag(string[] tagParts)
        {
            string result = string.Empty;

            StringBuilder tag = new StringBuilder();

            foreach (string value in tagParts)
            {
                if (value.IndexOf(tagSeparator) != -1)
                {
                    throw new ArgumentOutOfRangeException(
                        "tagParts", tagParts, string.Format(CultureInfo.CurrentCulture, "Value array entries cannot contain the tag separator '{0}'", tagSeparator));
                }
                tag.Append(value).Append(tagSeparator);
            }

            result = tag.ToString();
            // Drops the separator appended after the last part; TrimEnd removes every trailing
            // one, so trailing empty parts vanish too: {"A", ""} builds "A::" and returns "A".
            result = result.TrimEnd(new char[1] { tagSeparator });
            return result;
        }

        /// <summary>
        /// Validates the tag, then finds or creates its node, sets its text to "tag (information)"
        /// and colours it black. SetNodeError does the same in red. Both hold nodeSyncRoot so tree
        /// updates do not interleave.
        /// </summary>
        internal void SetNodeInformation(string tag, string information)
        {
            // Check the arguments
            CheckArguments(tag, information);

            lock (nodeSyncRoot)
            {
                TreeNode node = SetTreeNodeLabel(tag, information);
                node.ForeColor = Color.Black;
            }
        }

        internal void SetNodeError(string tag, string error)
        {
            // Check the arguments
            CheckArguments(tag, error);

            lock (nodeSyncRoot)
            {
                TreeNode node = SetTreeNodeLabel(tag, error);
                node.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Does not touch the tree; it only records when removal was asked for, and
        /// cleanUp_Timer_Tick deletes the node once that time is more than thirty minutes old.
        /// </summary>
        internal void RemoveNode(string tag)
        {
            lock (nodesToRemove.SyncRoot)
            {
                if (!nodesToRemove.ContainsKey(tag))
                {
                    nodesToRemove.Add(tag, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // A repeated request overwrites the timestamp, so the thirty-minute wait
                    // starts again from the latest call.
                    nodesToRemove[tag] = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        #endregion Public Updater Functions

        #region Private Variables
        /// <summary>
        /// Splits a tag into hierarchy levels: the text before the last separator is the parent's
        /// tag.
        /// </summary>
        internal const char tagSeparator = ':';
        /// <summary>
        /// Lock object shared by SetNodeInformation and SetNodeError.
        /// </summary>
        private object nodeSyncRoot;
        /// <summary>
        /// Maps each tag waiting for removal to the time of its request, stored as an
        /// invariant-culture string that cleanUp_Timer_Tick parses back; access is locked on its
        /// SyncRoot.
        /// </summary>
        private StringDictionary nodesToRemove;
        #endregion Private Variables

        #region Private Functions

        /// <summary>
        /// Only the tag is checked: null throws ArgumentNullException, and an empty tag or one
        /// ending in the separator (which would give an empty last level) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void CheckArguments(string tag, string information)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(
                    "tag", "Value cannot be null");
            }
            if ((tag.Length == 0) ||
                tag.EndsWith(string.Format(CultureInfo.InvariantCulture, "{0}", tagSeparator)))
            {
                throw new ArgumentOutOfRangeException(
                    "tag", tag, string.Format(CultureInfo.CurrentCulture, "Value cannot be an empty string or end with the tag separator '{0}'", tagSeparator));
            }
        }

        /// <summary>
        /// Finds the node whose Name equals the full tag, creating it and any missing ancestors if
        /// absent, and sets its text, e.g. tag "Data:File1" with "Downloaded" shows "Data:File1
        /// (Downloaded)".
        /// </summary>
        private TreeNode SetTreeNodeLabel(string tag, string information)
        {
            try
            {
                files_TreeView.BeginUpdate();

                // Find the node
                TreeNode node = null;
                string label = string.Empty;

                node = FindTreeNode(files_TreeView.Nodes, tag);

                // Check if the node is not found, then add it
                if (node == null)
                {
                    node = AddNewNode(tag);
                }

                // Extract the label from the tag
                label = ExtractNodeLabelFromTag(tag);

                // Set the information
                node.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", tag, information);

                return node;
            }
            finally
            {
                // In finally so the tree repaints again even when lookup or creation throws.
                files_TreeView.EndUpdate();
            }
        }

        /// <summary>
        /// TreeNodeCollection.Find matches on the node Name, which AddNewNode sets to the full tag,
        /// and with true searches all descendants; the first match is returned, or null when there
        /// is none.
        /// </summary>
        private TreeNode FindTreeNode(TreeNodeCollection nodes, string nodeTag)
        {
            TreeNode[] treeNodes = nodes.Find(nodeTag, true);

            if (treeNodes != null && treeNodes.Length > 0)
            {
                // Node found
                return treeNodes[0];
            }

            // Node not found
            return null;
        }

        /// <summary>
        /// Creates the node for a tag under its parent's node and returns it, first creating the
        /// parent chain recursively when an ancestor is missing. A tag with no separator becomes a
        /// root node.
        /// </summary>
        private TreeNode AddNewNode(string tag)
        {
            TreeNode parentNode = null;
            string parentTag = string.Empty;
            TreeNode newNode = null;
            TreeNodeCollection nodes = null;

            // Determine the parent tag
            int tagSeparatorIndex = 0;
            tagSeparatorIndex = tag.LastIndexOf(tagSeparator);

            if (tagSeparatorIndex != -1)
            {
                parentTag = tag.Substring(
                    0, tagSeparatorIndex);

                parentNode = FindTreeNode(files_TreeView.Nodes, parentTag);

                // Recursion stops at a tag with no separator, so each level is created once, from
                // the top down.
                if (parentNode == null)
                {
                    // Parent node not found, recursively call Add new node with the parent tag
                    parentNode = AddNewNode(parentTag);
                }
            }

            newNode = new TreeNode(tag);
            newNode.Tag = tag;
            newNode.Name = tag;

            if (parentNode == null)
            {
                newNode.ImageIndex = 0;
                newNode.SelectedImageIndex = 0;
                nodes = files_TreeView.Nodes;
            }
            else
            {
                // The icon reflects depth: for "A:B:C" the parent tag "A:B" holds a separator,
                // giving image 2; "A:B" has parent "A", giving 1; the root "A" gets 0.
                if (parentTag.IndexOf(tagSeparator) == -1)
                {
                    newNode.ImageIndex = 1;
                    newNode.SelectedImageIndex = 1;
                }
                else
                {
                    newNode.ImageIndex = 2;
                    newNode.SelectedImageIndex = 2;
                }

                nodes = parentNode.Nodes;
            }

            // Add the node
            ThreadSafeAddTreeNode(nodes, newNode);

            return newNode;
        }

        /// <summary>
        /// Returns the last level of a tag, e.g. "A:B:C" gives "C"; a tag without a separator is
        /// returned whole.
        /// </summary>
        private string ExtractNodeLabelFromTag(string tag)
        {
            string label = string.Empty;

            int tagSeparatorIndex = 0;
            tagSeparatorIndex = tag.LastIndexOf(tagSeparator);

            if (tagSeparatorIndex == -1)
            {
                return tag;
            }

            tagSeparatorIndex++;

            label = tag.Substring(
                tagSeparatorIndex,
                tag.Length - tagSeparatorIndex);

            return label;
        }

        /// <summary>
        /// On the UI thread the node is added at once; from another thread BeginInvoke queues the
        /// add on the UI thread and returns without waiting for it.
        /// </summary>
        private void ThreadSafeAddTreeNode(TreeNodeCollection nodes, TreeNode newNode)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new treeNodeDelegate(AddTreeNode), new object[] { nodes, newNode });
            }
            else
            {
                AddTreeNode(nodes, newNode);
            }
        }

        private void ThreadSafeRemoveTreeNode(TreeNodeCollection nodes, TreeNode oldNode)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new treeNodeDelegate(RemoveTreeNode), new object[] { nodes, oldNode });
            }
            else
            {
                RemoveTreeNode(nodes, oldNode);
            }
        }

        /// <summary>
        /// Signature shared by AddTreeNode and RemoveTreeNode so either can be queued through
        /// BeginInvoke.
        /// </summary>
        private delegate void treeNodeDelegate(TreeNodeCollection nodes, TreeNode newNode);

        private void AddTreeNode(TreeNodeCollection nodes, TreeNode newNode)
        {
            lock (nodes)
            {
                nodes.Add(newNode);
            }
        }

        private void RemoveTreeNode(TreeNodeCollection nodes, TreeNode oldNode)
        {
            lock (nodes)
            {
                nodes.Remove(oldNode);
            }
        }

        #endregion Private Functions

        #region Force Process Failed Files Event

        /// <summary>
        /// Raised when the "Reprocess Failed Files" button is clicked; OnForceProcessFailedFiles
        /// calls it only if there are subscribers.
        /// </summary>
        internal event ForceProcessFailedFilesEvent ForceProcessFailedFiles;

        protected void OnForceProcessFailedFiles(EventArgs e)
        {
            if (ForceProcessFailedFiles != null)
            {
                ForceProcessFailedFiles(this, e);
            }
        }

        #endregion Force Process Failed Files Event

        #region Ignore Process Failed Files Event

        /// <summary>
        /// Raised when the "Ignore Failed Files" button is clicked.
        /// </summary>
        internal event IgnoreProcessFailedFilesEvent IgnoreProcessFailedFiles;

        protected void OnIgnoreProcessFailedFilesEvent(EventArgs e)
        {
            if (IgnoreProcessFailedFiles != null)
            {
                IgnoreProcessFailedFiles(this, e);
            }
        }

        #endregion Ignore Process Failed Files Event

        #region Event Handlers

        private void forceProcessFailed_Button_Click(object sender, EventArgs e)
        {
            OnForceProcessFailedFiles(new EventArgs());
        }

        private void ignoreProcessFailed_Button_Click(object sender, EventArgs e)
        {
            OnIgnoreProcessFailedFilesEvent(new EventArgs());
        }

        /// <summary>
        /// Removes from the tree each node whose removal request is more than thirty minutes old,
        /// then forgets those requests; newer requests wait for a later tick.
        /// </summary>
        private void cleanUp_Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                TimeSpan intervalToRetainNodes = new TimeSpan(0, 30, 0);

                TreeNode nodeToRemove = null;
                DateTime nodeToRemoveTime = DateTime.MinValue;
                DateTime timeNow = DateTime.Now;

                StringCollection itemsToRemove = new StringCollection();

                lock (nodesToRemove.SyncRoot)
                {
                    // StringDictionary stores keys in lowercase, so the tag used here may differ
                    // in case from the one passed to RemoveNode; TreeNodeCollection.Find compares
                    // keys without regard to case.
                    foreach (string tag in nodesToRemove.Keys)
                    {
                        nodeToRemoveTime = DateTime.Parse(
                            nodesToRemove[tag],
                            CultureInfo.InvariantCulture);

                        // Example: a request stamped 10:00:00 qualifies on the first tick after
                        // 10:30:00, so with one-minute ticks the node goes by about 10:31.
                        if (nodeToRemoveTime.Add(intervalToRetainNodes) < timeNow)
                        {
                            // Removed from the collection that holds it: its parent's, or the root for a
                            // top-level node.
                            nodeToRemove = FindTreeNode(files_TreeView.Nodes, tag);

                            if (nodeToRemove != null)
                            {
                                ThreadSafeRemoveTreeNode(nodeToRemove.Parent?.Nodes ?? files_TreeView.Nodes, nodeToRemove);
                            }
                            // The entry is dropped even when no node is found, so a missing node
                            // does not keep its request alive.
                            itemsToRemove.Add(tag);
                        }
                    }

                    // Removal happens after the enumeration, because changing the dictionary while
                    // enumerating its keys throws.
                    foreach (string item in itemsToRemove)
                    {
                        nodesToRemove.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the trace output; entries not yet removed stay in the
                // dictionary and are tried again on the next tick.
                System.Diagnostics.Trace.WriteLine("Error", ex.ToString());
            }
        }

        #endregion Event Handlers

        #region Delegates
        private delegate void HandleUpdaterMessage(object sender, UpdaterMessageEventArgs e);

        #endregion Delegates

        #region Files Updater Functions

        /// <summary>
        /// Handles messages from the updater, possibly on a worker thread: it re-queues itself on
        /// the UI thread, then dispatches on the message type. Node messages set information or
        /// error text and may also schedule removal; status messages replace the status line.
        /// </summary>
        public override void iUpdater_UpdaterMessage(object sender, UpdaterMessageEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new HandleUpdaterMessage(iUpdater_UpdaterMessage), new object[] { sender, e });
                }
                else
                {
                    if (e.Message is NodeInformationMessage)
                    {
                        NodeInformationMessage message = (NodeInformationMessage)e.Message;
                        if (message.Error)
                        {
                            SetNodeError(message.NodeTag, message.Information);
                        }
                        else
                        {
                            SetNodeInformation(message.NodeTag, message.Information);
                        }

                        // Removal is only scheduled after the text is set, so the final message
                        // stays visible for the thirty-minute retention period.
                        if (message.Remove)
                        {
                            RemoveNode(message.NodeTag);
                        }
                    }
                    else if (e.Message is StatusMessage)
                    {
                        StatusMessage message = (StatusMessage)e.Message;
                        SetStatus(message.Status);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Files Updater Functions
    }
}
