/*
 * A fixed-size modal form asks for proxy credentials. The constructor builds the controls,
 * replaces the default message with the refusal's text and pre-fills the fields from earlier
 * credentials, and NetworkCredential reads the three boxes back.
 */
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace LorneLix.Net.Http
{
    /// <summary>
    /// Asks for the user name, password and domain to give a proxy that refused a request with the
    /// given exception. NetworkCredential holds the entry once the dialog closes with OK.
    /// </summary>
    internal class CredentialsDialog : Form
    {
        private Label message_Label;
        private Label userName_Label;
        private TextBox userName_TextBox;
        private Label password_Label;
        private TextBox password_TextBox;
        private Label domain_Label;
        private TextBox domain_TextBox;
        private Button ok_Button;
        private Button cancel_Button;

        internal CredentialsDialog(WebException exception, NetworkCredential credentials)
        {
            InitializeComponent();

            if (exception != null)
            {
                // Without an exception the label keeps its default one-line message.
                message_Label.Text = "The proxy server requires authentication:" + "\r\n" + exception.Message;
            }
            // Null credentials leave all three boxes empty.
            if (credentials != null)
            {
                userName_TextBox.Text = credentials.UserName;
                password_TextBox.Text = credentials.Password;
                domain_TextBox.Text = credentials.Domain;
            }
        }

        private void InitializeComponent()
        {
            this.message_Label = new Label();
            this.userName_Label = new Label();
            this.userName_TextBox = new TextBox();
            this.password_Label = new Label();
            this.password_TextBox = new TextBox();
            this.domain_Label = new Label();
            this.domain_TextBox = new TextBox();
            this.ok_Button = new Button();
            this.cancel_Button = new Button();
            this.SuspendLayout();

            this.message_Label.Location = new Point(12, 9);
            this.message_Label.Name = "message_Label";
            this.message_Label.Size = new Size(296, 40);
            this.message_Label.Text = "The proxy server requires authentication.";

            this.userName_Label.AutoSize = true;
            this.userName_Label.Location = new Point(12, 58);
            this.userName_Label.Name = "userName_Label";
            this.userName_Label.Text = "&User name:";

            this.userName_TextBox.Location = new Point(86, 55);
            this.userName_TextBox.Name = "userName_TextBox";
            this.userName_TextBox.Size = new Size(222, 20);
            this.userName_TextBox.TabIndex = 0;

            this.password_Label.AutoSize = true;
            this.password_Label.Location = new Point(12, 84);
            this.password_Label.Name = "password_Label";
            this.password_Label.Text = "&Password:";

            this.password_TextBox.Location = new Point(86, 81);
            this.password_TextBox.Name = "password_TextBox";
            this.password_TextBox.PasswordChar = '*';
            this.password_TextBox.Size = new Size(222, 20);
            this.password_TextBox.TabIndex = 1;

            this.domain_Label.AutoSize = true;
            this.domain_Label.Location = new Point(12, 110);
            this.domain_Label.Name = "domain_Label";
            this.domain_Label.Text = "&Domain:";

            this.domain_TextBox.Location = new Point(86, 107);
            this.domain_TextBox.Name = "domain_TextBox";
            this.domain_TextBox.Size = new Size(222, 20);
            this.domain_TextBox.TabIndex = 2;

            this.ok_Button.DialogResult = DialogResult.OK;
            this.ok_Button.Location = new Point(152, 140);
            this.ok_Button.Name = "ok_Button";
            this.ok_Button.Size = new Size(75, 23);
            this.ok_Button.TabIndex = 3;
            this.ok_Button.Text = "OK";

            this.cancel_Button.DialogResult = DialogResult.Cancel;
            this.cancel_Button.Location = new Point(233, 140);
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new Size(75, 23);
            this.cancel_Button.TabIndex = 4;
            this.cancel_Button.Text = "Cancel";

            this.AcceptButton = this.ok_Button;
            this.CancelButton = this.cancel_Button;
            this.ClientSize = new Size(320, 175);
            this.Controls.Add(this.message_Label);
            this.Controls.Add(this.userName_Label);
            this.Controls.Add(this.userName_TextBox);
            this.Controls.Add(this.password_Label);
            this.Controls.Add(this.password_TextBox);
            this.Controls.Add(this.domain_Label);
            this.Controls.Add(this.domain_TextBox);
            this.Controls.Add(this.ok_Button);
            this.Controls.Add(this.cancel_Button);
            this.Font = new Font("Tahoma", 8.0f);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Proxy Credentials";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The credentials as entered.
        /// </summary>
        internal NetworkCredential NetworkCredential
        {
            // A new credential is built on each read, with empty strings for blank boxes, so read
            // it after ShowDialog returns OK.
            get { return new NetworkCredential(userName_TextBox.Text, password_TextBox.Text, domain_TextBox.Text); }
        }
    }
}
