/*
 * A modal dialog that collects a name and closes with OK only after the name passes validation.
 * The OK button is also the form's accept button, so pressing Enter triggers it as well. It runs
 * ValidateName: on failure an error icon appears next to the text box and the dialog stays open;
 * on success DialogResult becomes OK and the form closes. Cancel skips validation and closes with
 * DialogResult.Cancel. Callers read the result through EnteredName and can replace the prompt text
 * through Description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorneLix.Data.DatabaseAccess.Interfaces
{
    using EventArgs = System.EventArgs;

    /// <summary>
    /// This dialog allows you to enter the name of a new database.
    /// </summary>
    public class NameInput : Form
    {
        /// <summary>
        /// Names the entered text must not equal, compared with List.Contains, so the match is
        /// exact and case-sensitive. This stays null when the parameterless constructor is used,
        /// and the name check is then skipped.
        /// </summary>
        private readonly List<string> _RestrictedNames;
        /// <summary>
        /// Any of these substrings anywhere in the name, the first character included, rejects it.
        /// </summary>
        private readonly string[] _RestrictedStrings = { "'", "\"", "#", "[", "]", ";" };

        //unrestricted characters -01234567890 
        //unrestricted characters A-Z
        //unrestricted characters _ 

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtDatabaseName;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label lblDescription;

        public NameInput()
        {
            InitializeComponent();
        }
        public NameInput(List<string> restrictedNames)
            : this()
        {
            _RestrictedNames = restrictedNames;
        }

        public string EnteredName
        {
            get
            {
                return txtDatabaseName.Text;
            }
            set
            {
                txtDatabaseName.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }
            set
            {
                lblDescription.Text = value;
            }
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: forbidden substrings, then
        /// characters invalid in file names, then the restricted-name list. For example, "a;b"
        /// fails with [;]. An empty name passes all three checks unless the list holds an empty
        /// string.
        /// </summary>
        private bool ValidateName(out string errorMessage)
        {
            string inputName = txtDatabaseName.Text;
            foreach (string restrictedString in _RestrictedStrings)
            {
                if (inputName.Contains(restrictedString))
                {
                    errorMessage = $"Invalid name. Invalid part was [{restrictedString}]";
                    return false;
                }
            }
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidChars)
            {
                // Database name must be at least 1 character, and thus, start at index 1
                if (inputName.IndexOf(invalidChar) > 0)
                {
                    errorMessage = $"Invalid name. Invalid part was [{invalidChar}]";
                    return false;
                }
            }
            if ((_RestrictedNames != null) && (_RestrictedNames.Contains(inputName)))
            {
                errorMessage = "Name already exists.";
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string errorMessage = string.Empty;
            bool success = ValidateName(out errorMessage);
            if (!success)
            {
                // Cleared first so that only the latest message is shown.
                errorProvider.Clear();
                errorProvider.SetError(txtDatabaseName, errorMessage);
                return;
            }
            else
            {
                errorProvider.Clear();
                // Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
                DialogResult = DialogResult.OK;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtDatabaseName = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.lblDescription = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(124, 61);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += this.btnOK_Click;
            // 
            // btnCancel
            // 
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(205, 61);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtDatabaseName
            // 
            this.txtDatabaseName.Location = new System.Drawing.Point(12, 35);
            this.txtDatabaseName.Name = "txtDatabaseName";
            this.txtDatabaseName.Size = new System.Drawing.Size(268, 20);
            this.txtDatabaseName.TabIndex = 2;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(12, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(268, 23);
            this.lblDescription.TabIndex = 3;
            this.lblDescription.Text = "Enter a name for the database.";
            // 
            // NameInput
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(299, 93);
            this.ControlBox = false;
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.txtDatabaseName);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "NameInput";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Name";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
