/*
 * A Windows Forms panel for editing proxy settings, with three options: system settings, a
 * manually specified proxy, or an automatic configuration script, plus optional credentials.
 * LoadSettings pushes saved values into the controls. The CheckedChanged handlers turn the three
 * option boxes into a mutually exclusive choice and enable only the inputs for the active option.
 * The getters read the result back; Proxy and ProxyAutoScript run the matching Validate method
 * first, so reading them can also show error icons through the shared ErrorProvider.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace LorneLix.Net.Http;

/// <summary>
/// Every option box's Checked state is the only storage. No settings are held in separate fields.
/// </summary>
public class ProxySettingsUserControl : UserControl
{
    private GroupBox proxyServer_GroupBox;
    private CheckBox useSystemSettings_CheckBox;
    private ErrorProvider proxySettings_ErrorProvider;
    private Label useSemicolons_Label;
    private Label exceptions_Label;
    private Label port_Label;
    private Label address_Label;
    private TextBox exceptions_TextBox;
    private CheckBox bypassLocal_CheckBox;
    private TextBox port_TextBox;
    private TextBox address_TextBox;
    private CheckBox chk_ProxySpecify;
    private Label lbl_ProxyAutoScriptAdd;
    private TextBox txt_ProxyAutoScriptAdd;
    private CheckBox chk_ProxyAutoScriptSpecify;
    private TextBox password_TextBox;
    private Label password_Label;
    private TextBox userName_TextBox;
    private Label username_Label;
    private CheckBox checkBox_SpecifyCredentials;
    private GroupBox groupBox_Credentials;
    private Label label1;
    private IContainer components;

    /// <summary>
    /// Written to only by ValidateProxyAutoScript when the script address or the script fails.
    /// </summary>
    private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<ProxySettingsUserControl>();

    public ProxySettingsUserControl()
    {
        InitializeComponent();
        // Hooked here rather than in InitializeComponent. It filters every keystroke typed into
        // the port box.
        port_TextBox.KeyPress += port_TextBox_KeyPress;
    }

    /// <summary>
    /// Each Checked assignment fires the handlers below, so the order matters. If several flags are
    /// true, the later one wins: system, then custom, then auto. With all three true, the
    /// auto-script box is the one left checked.
    /// </summary>
    internal void LoadSettings(
        bool useSystemSettings,
        bool useCustomProxy,
        bool useAutoProxyScript,
        WebProxy proxy,
        string scriptAddress,
        bool useSpecifiedCredentials,
        NetworkCredential credentials)
    {
        var exceptions = new StringBuilder();

        useSystemSettings_CheckBox.Checked = useSystemSettings;
        chk_ProxySpecify.Checked = useCustomProxy;
        chk_ProxyAutoScriptSpecify.Checked = useAutoProxyScript;

        if (proxy != null)
        {
            if (proxy.Address != null)
            {
                address_TextBox.Text = proxy.Address.Host;
                port_TextBox.Text = proxy.Address.Port.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
            bypassLocal_CheckBox.Checked = proxy.BypassProxyOnLocal;

            // Entries are joined with a trailing separator, e.g. "a;b;". The validators trim
            // semicolons at both ends, so this round-trips.
            foreach (var exception in proxy.BypassList)
            {
                exceptions.AppendFormat("{0};", exception);
            }
            exceptions_TextBox.Text = exceptions.ToString();
        }

        // The script address is only restored when that option is active. Otherwise the text box
        // keeps its previous contents.
        if (useAutoProxyScript)
        {
            txt_ProxyAutoScriptAdd.Text = scriptAddress;
        }

        checkBox_SpecifyCredentials.Checked = useSpecifiedCredentials;

        // Text is filled whether or not useSpecifiedCredentials is set. The boxes just stay
        // disabled until the credentials box is checked.
        if (credentials != null)
        {
            userName_TextBox.Text = credentials.UserName;
            password_TextBox.Text = credentials.Password;
        }
    }

    #region Windows Forms Designer

    /// <summary>
    /// Builds the layout with System Settings checked and the proxy group, script address and
    /// credentials group disabled. These disabled states match what the handlers produce for that
    /// default.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var resources = new ComponentResourceManager(typeof(ProxySettingsUserControl));
        proxyServer_GroupBox = new GroupBox();
        useSemicolons_Label = new Label();
        exceptions_Label = new Label();
        port_Label = new Label();
        address_Label = new Label();
        exceptions_TextBox = new TextBox();
        bypassLocal_CheckBox = new CheckBox();
        port_TextBox = new TextBox();
        address_TextBox = new TextBox();
        useSystemSettings_CheckBox = new CheckBox();
        proxySettings_ErrorProvider = new ErrorProvider(components);
        txt_ProxyAutoScriptAdd = new TextBox();
        chk_ProxySpecify = new CheckBox();
        chk_ProxyAutoScriptSpecify = new CheckBox();
        lbl_ProxyAutoScriptAdd = new Label();
        checkBox_SpecifyCredentials = new CheckBox();
        password_TextBox = new TextBox();
        password_Label = new Label();
        userName_TextBox = new TextBox();
        username_Label = new Label();
        groupBox_Credentials = new GroupBox();
        label1 = new Label();
        proxyServer_GroupBox.SuspendLayout();
        ((ISupportInitialize)proxySettings_ErrorProvider).BeginInit();
        groupBox_Credentials.SuspendLayout();
        SuspendLayout();

        // proxyServer_GroupBox
        proxyServer_GroupBox.Controls.Add(useSemicolons_Label);
        proxyServer_GroupBox.Controls.Add(exceptions_Label);
        proxyServer_GroupBox.Controls.Add(port_Label);
        proxyServer_GroupBox.Controls.Add(address_Label);
        proxyServer_GroupBox.Controls.Add(exceptions_TextBox);
        proxyServer_GroupBox.Controls.Add(bypassLocal_CheckBox);
        proxyServer_GroupBox.Controls.Add(port_TextBox);
        proxyServer_GroupBox.Controls.Add(address_TextBox);
        proxyServer_GroupBox.Enabled = false;
        proxyServer_GroupBox.FlatStyle = FlatStyle.System;
        proxyServer_GroupBox.Location = new Point(6, 157);
        proxyServer_GroupBox.Name = "proxyServer_GroupBox";
        proxyServer_GroupBox.Size = new Size(310, 185);
        proxyServer_GroupBox.TabIndex = 1;
        proxyServer_GroupBox.TabStop = false;
        proxyServer_GroupBox.Text = "Proxy server";

        // useSemicolons_Label
        useSemicolons_Label.AutoSize = true;
        useSemicolons_Label.FlatStyle = FlatStyle.System;
        useSemicolons_Label.Location = new Point(19, 159);
        useSemicolons_Label.Name = "useSemicolons_Label";
        useSemicolons_Label.Size = new Size(193, 13);
        useSemicolons_Label.TabIndex = 19;
        useSemicolons_Label.Text = "Use semicolons (;) to separate entries.";

        // exceptions_Label
        exceptions_Label.AutoSize = true;
        exceptions_Label.FlatStyle = FlatStyle.System;
        exceptions_Label.Location = new Point(19, 91);
        exceptions_Label.Name = "exceptions_Label";
        exceptions_Label.Size = new Size(269, 13);
        exceptions_Label.TabIndex = 17;
        exceptions_Label.Text = "Do &not use proxy server for addresses beginning with:";

        // port_Label
        port_Label.AutoSize = true;
        port_Label.FlatStyle = FlatStyle.System;
        port_Label.Location = new Point(212, 33);
        port_Label.Name = "port_Label";
        port_Label.Size = new Size(31, 13);
        port_Label.TabIndex = 14;
        port_Label.Text = "Por&t:";

        // address_Label
        address_Label.AutoSize = true;
        address_Label.FlatStyle = FlatStyle.System;
        address_Label.Location = new Point(19, 33);
        address_Label.Name = "address_Label";
        address_Label.Size = new Size(50, 13);
        address_Label.TabIndex = 12;
        address_Label.Text = "Addr&ess:";

        // exceptions_TextBox
        exceptions_TextBox.Location = new Point(19, 114);
        exceptions_TextBox.Multiline = true;
        exceptions_TextBox.Name = "exceptions_TextBox";
        exceptions_TextBox.ScrollBars = ScrollBars.Vertical;
        exceptions_TextBox.Size = new Size(277, 34);
        exceptions_TextBox.TabIndex = 18;

        // bypassLocal_CheckBox
        bypassLocal_CheckBox.FlatStyle = FlatStyle.System;
        bypassLocal_CheckBox.Location = new Point(19, 58);
        bypassLocal_CheckBox.Name = "bypassLocal_CheckBox";
        bypassLocal_CheckBox.Size = new Size(250, 13);
        bypassLocal_CheckBox.TabIndex = 16;
        bypassLocal_CheckBox.Text = "&Bypass proxy server for local addresses";

        // port_TextBox
        port_TextBox.Location = new Point(247, 30);
        port_TextBox.MaxLength = 5;
        port_TextBox.Name = "port_TextBox";
        port_TextBox.Size = new Size(48, 20);
        port_TextBox.TabIndex = 15;

        // address_TextBox
        address_TextBox.Location = new Point(73, 30);
        address_TextBox.MaxLength = 255;
        address_TextBox.Name = "address_TextBox";
        address_TextBox.Size = new Size(129, 20);
        address_TextBox.TabIndex = 13;

        // useSystemSettings_CheckBox
        useSystemSettings_CheckBox.AccessibleDescription = "";
        useSystemSettings_CheckBox.AccessibleName = "";
        useSystemSettings_CheckBox.Checked = true;
        useSystemSettings_CheckBox.CheckState = CheckState.Checked;
        useSystemSettings_CheckBox.FlatStyle = FlatStyle.System;
        useSystemSettings_CheckBox.Location = new Point(8, 8);
        useSystemSettings_CheckBox.Name = "useSystemSettings_CheckBox";
        useSystemSettings_CheckBox.Size = new Size(200, 13);
        useSystemSettings_CheckBox.TabIndex = 0;
        useSystemSettings_CheckBox.Text = "Use System Settings (Recommended)";
        useSystemSettings_CheckBox.CheckedChanged += useSystemSettings_CheckBox_CheckedChanged;

        // proxySettings_ErrorProvider
        proxySettings_ErrorProvider.BlinkRate = 100;
        proxySettings_ErrorProvider.ContainerControl = this;

        // txt_ProxyAutoScriptAdd
        txt_ProxyAutoScriptAdd.Enabled = false;
        txt_ProxyAutoScriptAdd.Location = new Point(80, 368);
        txt_ProxyAutoScriptAdd.MaxLength = 255;
        txt_ProxyAutoScriptAdd.Name = "txt_ProxyAutoScriptAdd";
        txt_ProxyAutoScriptAdd.Size = new Size(221, 20);
        txt_ProxyAutoScriptAdd.TabIndex = 21;

        // chk_ProxySpecify
        chk_ProxySpecify.AccessibleDescription = "";
        chk_ProxySpecify.AccessibleName = "";
        chk_ProxySpecify.FlatStyle = FlatStyle.System;
        chk_ProxySpecify.Location = new Point(8, 138);
        chk_ProxySpecify.Name = "chk_ProxySpecify";
        chk_ProxySpecify.Size = new Size(200, 13);
        chk_ProxySpecify.TabIndex = 2;
        chk_ProxySpecify.Text = "Specify a Proxy";
        chk_ProxySpecify.CheckedChanged += chk_ProxySpecify_CheckedChanged;

        // chk_ProxyAutoScriptSpecify
        chk_ProxyAutoScriptSpecify.AccessibleDescription = "";
        chk_ProxyAutoScriptSpecify.AccessibleName = "";
        chk_ProxyAutoScriptSpecify.FlatStyle = FlatStyle.System;
        chk_ProxyAutoScriptSpecify.Location = new Point(8, 346);
        chk_ProxyAutoScriptSpecify.Name = "chk_ProxyAutoScriptSpecify";
        chk_ProxyAutoScriptSpecify.Size = new Size(200, 13);
        chk_ProxyAutoScriptSpecify.TabIndex = 3;
        chk_ProxyAutoScriptSpecify.Text = "Use automatic configuration script";
        chk_ProxyAutoScriptSpecify.CheckedChanged += chk_ProxyAutoScriptSpecify_CheckedChanged;

        // lbl_ProxyAutoScriptAdd
        lbl_ProxyAutoScriptAdd.AutoSize = true;
        lbl_ProxyAutoScriptAdd.Enabled = false;
        lbl_ProxyAutoScriptAdd.FlatStyle = FlatStyle.System;
        lbl_ProxyAutoScriptAdd.Location = new Point(24, 369);
        lbl_ProxyAutoScriptAdd.Name = "lbl_ProxyAutoScriptAdd";
        lbl_ProxyAutoScriptAdd.Size = new Size(50, 13);
        lbl_ProxyAutoScriptAdd.TabIndex = 20;
        lbl_ProxyAutoScriptAdd.Text = "Addr&ess:";

        // checkBox_SpecifyCredentials
        checkBox_SpecifyCredentials.AccessibleDescription = "";
        checkBox_SpecifyCredentials.AccessibleName = "";
        checkBox_SpecifyCredentials.FlatStyle = FlatStyle.System;
        checkBox_SpecifyCredentials.Location = new Point(8, 394);
        checkBox_SpecifyCredentials.Name = "checkBox_SpecifyCredentials";
        checkBox_SpecifyCredentials.Size = new Size(200, 13);
        checkBox_SpecifyCredentials.TabIndex = 2;
        checkBox_SpecifyCredentials.Text = "Specify Credentials";
        checkBox_SpecifyCredentials.CheckedChanged += checkBox_SpecifyCredentials_CheckedChanged;

        // password_TextBox
        password_TextBox.Enabled = false;
        password_TextBox.Location = new Point(86, 40);
        password_TextBox.Name = "password_TextBox";
        password_TextBox.PasswordChar = '*';
        password_TextBox.Size = new Size(210, 20);
        password_TextBox.TabIndex = 23;

        // password_Label
        password_Label.AutoSize = true;
        password_Label.FlatStyle = FlatStyle.System;
        password_Label.Location = new Point(17, 43);
        password_Label.Name = "password_Label";
        password_Label.Size = new Size(57, 13);
        password_Label.TabIndex = 25;
        password_Label.Text = "&Password:";
        password_Label.TextAlign = ContentAlignment.MiddleLeft;

        // userName_TextBox
        userName_TextBox.Enabled = false;
        userName_TextBox.Font = new Font("Tahoma", 8f);
        userName_TextBox.Location = new Point(86, 14);
        userName_TextBox.Name = "userName_TextBox";
        userName_TextBox.Size = new Size(210, 20);
        userName_TextBox.TabIndex = 22;

        // username_Label
        username_Label.AutoSize = true;
        username_Label.FlatStyle = FlatStyle.System;
        username_Label.Location = new Point(17, 15);
        username_Label.Name = "username_Label";
        username_Label.Size = new Size(62, 13);
        username_Label.TabIndex = 24;
        username_Label.Text = "&User name:";
        username_Label.TextAlign = ContentAlignment.MiddleLeft;

        // groupBox_Credentials
        groupBox_Credentials.Controls.Add(userName_TextBox);
        groupBox_Credentials.Controls.Add(username_Label);
        groupBox_Credentials.Controls.Add(password_TextBox);
        groupBox_Credentials.Controls.Add(password_Label);
        groupBox_Credentials.Enabled = false;
        groupBox_Credentials.Font = new Font("Tahoma", 8f);
        groupBox_Credentials.Location = new Point(6, 411);
        groupBox_Credentials.Name = "groupBox_Credentials";
        groupBox_Credentials.Size = new Size(310, 70);
        groupBox_Credentials.TabIndex = 0;
        groupBox_Credentials.TabStop = false;

        // label1
        label1.AutoSize = true;
        label1.Location = new Point(5, 35);
        label1.Name = "label1";
        label1.Size = new Size(312, 78);
        label1.TabIndex = 22;
        label1.Text = resources.GetString("label1.Text");

        // ProxySettingsUserControl
        Controls.Add(label1);
        Controls.Add(groupBox_Credentials);
        Controls.Add(chk_ProxyAutoScriptSpecify);
        Controls.Add(chk_ProxySpecify);
        Controls.Add(proxyServer_GroupBox);
        Controls.Add(useSystemSettings_CheckBox);
        Controls.Add(txt_ProxyAutoScriptAdd);
        Controls.Add(lbl_ProxyAutoScriptAdd);
        Controls.Add(checkBox_SpecifyCredentials);
        Font = new Font("Tahoma", 8f);
        Name = "ProxySettingsUserControl";
        Size = new Size(339, 486);
        proxyServer_GroupBox.ResumeLayout(false);
        proxyServer_GroupBox.PerformLayout();
        ((ISupportInitialize)proxySettings_ErrorProvider).EndInit();
        groupBox_Credentials.ResumeLayout(false);
        groupBox_Credentials.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Disposes the designer container, which owns the ErrorProvider, before the base control
    /// releases child controls.
    /// </summary>
    protected override void Dispose(Boolean disposing)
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

    /// <summary>
    /// Only the checked case acts. Unchecking System Settings leaves every option unchecked until
    /// another box is ticked.
    /// </summary>
    private void useSystemSettings_CheckBox_CheckedChanged(Object sender, EventArgs e)
    {
        var value = useSystemSettings_CheckBox.Checked;

        if (value)
        {
            proxyServer_GroupBox.Enabled = false;
            chk_ProxySpecify.Checked = false;
            txt_ProxyAutoScriptAdd.Enabled = false;
            lbl_ProxyAutoScriptAdd.Enabled = false;
            chk_ProxyAutoScriptSpecify.Checked = false;
        }
    }

    /// <summary>
    /// Runs on every key press. It clears any earlier error, then swallows anything that is neither
    /// a control key (so Backspace still works) nor a numeric character.
    /// </summary>
    private void port_TextBox_KeyPress(Object sender, KeyPressEventArgs e)
    {
        proxySettings_ErrorProvider.SetError(port_TextBox, String.Empty);

        if (!Char.IsControl(e.KeyChar) && !Char.IsNumber(e.KeyChar))
        {
            e.Handled = true;
            proxySettings_ErrorProvider.SetError(port_TextBox, "Please enter numbers only");
        }
    }

    /// <summary>
    /// Checking this unchecks the other two options. Their own handlers then run and only disable
    /// their inputs. Unchecking it just disables the script address.
    /// </summary>
    private void chk_ProxyAutoScriptSpecify_CheckedChanged(Object sender, EventArgs e)
    {
        var value = chk_ProxyAutoScriptSpecify.Checked;

        if (value)
        {
            proxyServer_GroupBox.Enabled = false;
            chk_ProxySpecify.Checked = false;
            useSystemSettings_CheckBox.Checked = false;

            txt_ProxyAutoScriptAdd.Enabled = true;
            lbl_ProxyAutoScriptAdd.Enabled = true;
        }
        else
        {
            txt_ProxyAutoScriptAdd.Enabled = false;
            lbl_ProxyAutoScriptAdd.Enabled = false;
        }
    }

    /// <summary>
    /// Mirrors the auto-script handler. Only this option enables the proxy server group.
    /// </summary>
    private void chk_ProxySpecify_CheckedChanged(Object sender, EventArgs e)
    {
        var value = chk_ProxySpecify.Checked;

        if (value)
        {
            useSystemSettings_CheckBox.Checked = false;
            txt_ProxyAutoScriptAdd.Enabled = false;
            lbl_ProxyAutoScriptAdd.Enabled = false;
            chk_ProxyAutoScriptSpecify.Checked = false;

            proxyServer_GroupBox.Enabled = true;
        }
        else
        {
            proxyServer_GroupBox.Enabled = false;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// All four error icons are cleared first, so a previous failure does not linger. Each check
    /// runs independently so that several fields can be flagged at once. The method returns false
    /// if any of them fails.
    /// </summary>
    internal Boolean ValidateCustomProxy()
    {
        var valid = true;

        proxySettings_ErrorProvider.SetError(address_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(port_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(exceptions_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(txt_ProxyAutoScriptAdd, String.Empty);

        // Verify host:
        var hostAddress = address_TextBox.Text.Trim();
        // CheckHostName accepts DNS names and IPv4 or IPv6 literals. An empty or whitespace-only
        // address gives Unknown and is rejected.
        if (Uri.CheckHostName(hostAddress) == UriHostNameType.Unknown)
        {
            proxySettings_ErrorProvider.SetError(address_TextBox, "Host address is invalid.");
            valid = false;
        }

        // Verify port #:
        var hostPortSubString = port_TextBox.Text.Trim();
        // Checks ASCII digits strictly. Pasted text skips the KeyPress filter, and Char.IsNumber
        // also accepts non-ASCII numerals.
        foreach (var c in hostPortSubString)
        {
            if (c < '0' || c > '9')
            {
                proxySettings_ErrorProvider.SetError(port_TextBox, "Port must be a number.");
                valid = false;
                break;
            }
        }
        if (hostPortSubString == String.Empty)
        {
            proxySettings_ErrorProvider.SetError(port_TextBox, "Port must be specified.");
            valid = false;
        }
        int portNumber;
        // Example: "70000" parses and exceeds 65535, so it is flagged. "8080" passes.
        if (Int32.TryParse(hostPortSubString, out portNumber) && portNumber > 65535)
        {
            proxySettings_ErrorProvider.SetError(port_TextBox, "Port must be between 0 and 65535.");
            valid = false;
        }

        // Verify the exceptions to bypass. If the user specifies nothing, 
        // that is perfectly fine (indicating that the proxy is used for
        // all hosts). However, each item that IS specified must be a 
        // valid regular expression.
        var bypassList = exceptions_TextBox.Text
            .Trim()
            .Trim(';');
        if (bypassList.Length > 0)
        {
            // Each entry between semicolons is compiled as a regular expression. The first one
            // that throws ArgumentException stops the loop and flags the whole box.
            var expressions = bypassList.Split(';');
            foreach (var expression in expressions)
            {
                try
                {
                    // This instantiation will raise an exception if the string is not a valid
                    // regular expression:
                    var testCompiled = new System.Text.RegularExpressions.Regex(expression);
                }
                catch (ArgumentException)
                {
                    proxySettings_ErrorProvider.SetError(exceptions_TextBox,
                        "Bypass entries must be valid regular expressions");
                    valid = false;
                    break;
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// First checks that the text parses as an absolute Uri, then builds an AutoWebProxy from it
    /// and asks for the proxy for a fixed request address. Any exception in that step means
    /// failure.
    /// </summary>
    internal Boolean ValidateProxyAutoScript()
    {
        proxySettings_ErrorProvider.SetError(address_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(port_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(exceptions_TextBox, String.Empty);
        proxySettings_ErrorProvider.SetError(txt_ProxyAutoScriptAdd, String.Empty);

        var urlAddress = txt_ProxyAutoScriptAdd.Text;

        var reqUri = new Uri("http://www.lornelix.com");

        AutoWebProxy autoProxy = null;
        Uri remoteAddress;

        try
        {
            // A parse failure is logged and returns false at once. The script itself is not tried.
            remoteAddress = new Uri(urlAddress);
        }
        catch (Exception uriEx)
        {
            _logger.Error(uriEx, "Autoproxy Uri {Uri} is invalid", urlAddress);
            return false;
        }

        try
        {
            autoProxy = new AutoWebProxy(remoteAddress);
            var proxyToBeUsed = autoProxy.GetProxy(reqUri);

            return true;
        }
        catch (Exception webEx)
        {
            // This path covers both construction and lookup failures, and sets the error icon on
            // the script box.
            proxySettings_ErrorProvider.SetError(txt_ProxyAutoScriptAdd, "Proxy script invalid.");
            _logger.Error(webEx, "Proxy script is invalid");
            return false;
        }
    }

    /// <summary>
    /// The group box and both text boxes follow the checkbox together.
    /// </summary>
    private void checkBox_SpecifyCredentials_CheckedChanged(Object sender, EventArgs e)
    {
        userName_TextBox.Enabled = checkBox_SpecifyCredentials.Checked;
        password_TextBox.Enabled = checkBox_SpecifyCredentials.Checked;
        groupBox_Credentials.Enabled = checkBox_SpecifyCredentials.Checked;
    }

    #endregion

    #region Properties

    /// <summary>
    /// These three flags read the option boxes directly, with no validation.
    /// </summary>
    internal Boolean UseSystemSettings
    {
        get { return useSystemSettings_CheckBox.Checked; }
    }

    internal Boolean UseCustomProxy
    {
        get { return chk_ProxySpecify.Checked; }
    }

    internal Boolean UseAutoProxyScript
    {
        get { return chk_ProxyAutoScriptSpecify.Checked; }
    }

    /// <summary>
    /// Returns null unless the custom option is checked and ValidateCustomProxy passes. Reading it
    /// therefore refreshes the error icons.
    /// </summary>
    internal WebProxy Proxy
    {
        get
        {
            WebProxy proxy = null;
            Uri hostAddress = null;
            var bypassLocal = false;
            string[] exceptions = null;
            string hostAddressSubString;
            string hostPortSubString;
            string bypassList;
            UriBuilder locationBuilder = null;

            if (UseCustomProxy && ValidateCustomProxy())
            {
                hostAddressSubString = address_TextBox.Text.Trim();
                if (hostAddressSubString.Length > 0)
                {
                    hostPortSubString = port_TextBox.Text.Trim();
                    // The host goes through UriBuilder and then the typed port replaces its
                    // default port. Example: "proxy.local" with "3128" gives a Uri on port 3128.
                    locationBuilder = new UriBuilder(hostAddressSubString);
                    if (hostPortSubString.Length > 0)
                    {
                        locationBuilder.Port = int.Parse(hostPortSubString, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    hostAddress = locationBuilder.Uri;

                    bypassLocal = bypassLocal_CheckBox.Checked;
                    bypassList = exceptions_TextBox.Text
                        .Trim()
                        .Trim(';');
                    if (bypassList.Length > 0)
                    {
                        // A null list (no entries) is passed to WebProxy when the box is empty or
                        // holds only semicolons.
                        exceptions = bypassList.Split(';');
                    }

                    proxy = new WebProxy(hostAddress, bypassLocal, exceptions);
                }
            }

            return proxy;
        }
    }

    /// <summary>
    /// Returns an empty string, not null, when the script option is off or validation fails.
    /// </summary>
    internal string ProxyAutoScript
    {
        get
        {
            var scriptLocation = String.Empty;

            if (UseAutoProxyScript && ValidateProxyAutoScript())
            {
                scriptLocation = txt_ProxyAutoScriptAdd.Text;
            }

            return scriptLocation;
        }
    }

    internal Boolean UseSpecifiedCredentials
    {
        get { return checkBox_SpecifyCredentials.Checked; }
    }

    /// <summary>
    /// A new NetworkCredential is built on every read, even when the credentials box is unchecked.
    /// Callers check UseSpecifiedCredentials.
    /// </summary>
    internal NetworkCredential Credentials
    {
        get { return new NetworkCredential(userName_TextBox.Text, password_TextBox.Text); }
    }

    #endregion
}
