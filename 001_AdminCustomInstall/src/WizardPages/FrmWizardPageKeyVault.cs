/*
 * Collects whether the install will use Azure Key Vault and, if so, the vault URIs for the MFA
 * server and the API server. Ticking the check box enables the two URI boxes and their test
 * buttons. Each test builds an AzureKeyVaultHelper with the default Azure credential and reports
 * either success or the exception message in the shared message box. AllowKillFocus blocks leaving
 * the page while the box is ticked and a URI is missing. GetSettings then copies the choice into
 * InstallationSettings, bypassing the page's controls for Azure infrastructure-as-code installs.
 */
using System;
using System.Windows.Forms;
using AdminCustomInstall.Azure;
using AdminCustomInstall.SystemInstaller;
using AdminCustomInstall.Wizard;
using System.Data;

namespace AdminCustomInstall.WizardPages {
    public class FrmWizardPageKeyVault : FrmWizardPageTemplate {
        protected DataSet Ds = new DataSet();
        protected DataTable Dt = new DataTable();

        /// <summary>
        /// The caller sets this before the page loads; the Load handler reads it only to word the
        /// environment sentence.
        /// </summary>
        public FrmMain.InstallEnvironment InstallationEnvironment { get; set; } = FrmMain.InstallEnvironment.Unknown;


        /// <summary>
        /// Window class style bit that the CreateParams override adds so the page's close button is
        /// disabled; class styles take effect when the window is created.
        /// </summary>
        private const int CpNoCloseButton = 0x200;
        private const string LinkHasBeenCopiedToClipboard = "Link has been copied to the clipboard.";

        public FrmWizardPageKeyVault() {
            InitializeComponent();   
        }

        /// <summary>
        /// Text is assigned before InitializeComponent, and the designer code never sets Text, so
        /// the title survives.
        /// </summary>
        public FrmWizardPageKeyVault(string title, bool previous, bool next, bool finish):base(title,previous,next,finish) {
            this.Text = title;
            InitializeComponent();  
        }

        protected override CreateParams CreateParams {
            get {
                CreateParams param = base.CreateParams;
                // Bitwise OR keeps every style the base form asked for and only adds the no-close
                // bit.
                param.ClassStyle = param.ClassStyle | CpNoCloseButton;
                return param;
            }
        }

        /// <summary>
        /// For an Azure PCO install the check box and text boxes are ignored: key vault use is
        /// forced on and both URIs come from the infrastructure-as-code settings, looked up by
        /// vault type. Otherwise UseKeyVault mirrors the check box. When it is unticked the method
        /// returns early, so URIs already in settings are left as they were.
        /// </summary>
        public void GetSettings(InstallationSettings settings)
        {
            if (settings.IsThisAzurePCOInstall)
            {
                settings.UseKeyVault = true;
                settings.MfaKeyVaultUri = settings.AzureInfrastructureAsCodeConfigSettings.GetAzureKeyVaultResourceName(AzureInfrastructureAsCodeSettings.KeyVaultType.Mfa);
                settings.ApiKeyVaultUri = settings.AzureInfrastructureAsCodeConfigSettings.GetAzureKeyVaultResourceName(AzureInfrastructureAsCodeSettings.KeyVaultType.Api);
            }
            else
            {
                settings.UseKeyVault = this.checkBoxUseAzureKeyVault.Checked;
                if (!settings.UseKeyVault) 
                    return;

                settings.MfaKeyVaultUri = textBoxMfaKeyVaultUri.Text;
                settings.ApiKeyVaultUri = textBoxApiKeyVaultUri.Text;
            }
        }


        /// <summary>
        /// With the box unticked the page can always be left. When it is ticked, an empty MFA URI
        /// records an error but still lets the API URI be checked; an empty API URI returns false
        /// at once. Whitespace-only text passes, since only null or empty is rejected.
        /// </summary>
        public override bool AllowKillFocus()
        {
            if (!this.checkBoxUseAzureKeyVault.Checked) return true;

            var retValue = true;
            if (string.IsNullOrEmpty(textBoxMfaKeyVaultUri.Text))
            {
                Util.SetMessageBoxError(textBoxMsg, "Please enter Mfa Server Key Vault Uri.");
                retValue = false;

            }


            if (string.IsNullOrEmpty(textBoxApiKeyVaultUri.Text))
            {
                Util.SetMessageBoxError(textBoxMsg, "Please enter Api Server Key Vault Uri.");
                return false;

            }
            return retValue;
        }

        private void FrmWizardPageKeyVault_Load(object sender, EventArgs e) {
            // Azure and AzureMarketPlace count as being in Azure; every other value, including the
            // default Unknown, inserts NOT into the sentence.
            string notText = (InstallationEnvironment == FrmMain.InstallEnvironment.Azure || InstallationEnvironment == FrmMain.InstallEnvironment.AzureMarketPlace)? "" : "NOT";
            textBoxMsg.Text = "If you plan to use the Azure Key Vault today, please check Use Azure Key Vault and specify the MFA server Key Vault Uri and API server Key Vault Uri. Using an Azure Key Vault can take a little extra time to configure so if you are not sure how set-up so skip it for now. You can always add it later ";
            textBoxMsg.Text += "We are detecting that you are " + notText + " in an Azure environment. ";
 

        }

 
        /// <summary>
        /// new Uri throws for empty or relative text. That exception lands in the catch and is
        /// shown just like a failed access check.
        /// </summary>
        private void buttonTestKeyVault_Click(object sender, EventArgs e) {
            try {
                var keyVault = new AzureKeyVaultHelper();
                keyVault.SetDefaultAzureCredentialCredential(true);
                keyVault.CheckKeyVaultAccess(new Uri(textBoxMfaKeyVaultUri.Text));
                textBoxMsg.Text = "Connection to the MFA key vault is good";

            }
            catch (Exception ex) {
                textBoxMsg.Text = ex.Message;
            }


        }

        /// <summary>
        /// Runs the same check as the MFA test button on every edit, creating a fresh helper each
        /// time. Partial input therefore shows a parse or access error until the text forms a
        /// reachable absolute URI.
        /// </summary>
        private void textBoxMfaKeyVaultUri_TextChanged(object sender, EventArgs e) {
            try {
                var keyVault = new AzureKeyVaultHelper();
                keyVault.SetDefaultAzureCredentialCredential(true);

                keyVault.CheckKeyVaultAccess(new Uri(textBoxMfaKeyVaultUri.Text));
                textBoxMsg.Text = "Connection to the MFA key vault is good";


            }
            catch (Exception ex) {
                textBoxMsg.Text = ex.Message;
            }

        }

        /// <summary>
        /// Same check against the API URI; the API box has no TextChanged handler, so it is tested
        /// only on click.
        /// </summary>
        private void buttonTestApiKeyVault_Click(object sender, EventArgs e) {
            try {
                var keyVault = new AzureKeyVaultHelper();
                
                keyVault.SetDefaultAzureCredentialCredential(true);
                keyVault.CheckKeyVaultAccess(new Uri(textBoxApiKeyVaultUri.Text));
                textBoxMsg.Text = "Connection to the API key vault is good";
                

            }
            catch (Exception ex) {
                textBoxMsg.Text = ex.Message;
            }
        }

        private void buttonCopyKeyVaultHelpLink_Click(object sender, EventArgs e) {
            // The link label's visible text is the address itself, so that is what gets copied;
            // Util reports the result in textBoxMsg.
            Util.CopyToClipboard(linkLabelKeyVaultHelpLink.Text, textBoxMsg, LinkHasBeenCopiedToClipboard);
        }

        private void linkLabelKeyVaultHelpLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Util.OpenBrowserWindow(linkLabelKeyVaultHelpLink.Text, textBoxMsg);
        }

        private void buttonCopyKeyVaultHelpLinkOnPrem1_Click(object sender, EventArgs e)
        {
            Util.CopyToClipboard(linkLabelKeyVaultHelpLinkOnPrem1.Text, textBoxMsg, LinkHasBeenCopiedToClipboard);
        }

        private void linkLabelKeyVaultHelpLinkOnPrem1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Util.OpenBrowserWindow(linkLabelKeyVaultHelpLinkOnPrem1.Text, textBoxMsg);
        }

        private void buttonCopyKeyVaultHelpLinkOnPrem2_Click(object sender, EventArgs e) {
            Util.CopyToClipboard(linkLabelKeyVaultHelpLinkOnPrem2.Text, textBoxMsg, LinkHasBeenCopiedToClipboard);
        }

        private void linkLabelKeyVaultHelpLinkOnPrem2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Util.OpenBrowserWindow(linkLabelKeyVaultHelpLinkOnPrem2.Text, textBoxMsg);
        }

        /// <summary>
        /// Keeps both URI boxes and both test buttons in step with the check box. It is wired to
        /// Click, so setting Checked from code alone does not update them.
        /// </summary>
        private void checkBoxUseAzureKeyVault_Click(object sender, EventArgs e) {
            textBoxMfaKeyVaultUri.Enabled= this.checkBoxUseAzureKeyVault.Checked;
            textBoxApiKeyVaultUri.Enabled = this.checkBoxUseAzureKeyVault.Checked;
            buttonTestApiKeyVault.Enabled = this.checkBoxUseAzureKeyVault.Checked;
            buttonTestMfaKeyVault.Enabled = this.checkBoxUseAzureKeyVault.Checked;

        }

        private void checkBoxUseAzureKeyVault_CheckedChanged(object sender, EventArgs e) {

        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container when present, then lets the base form release its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both URI boxes are capped at 50 characters and, like the test buttons, start disabled to
        /// match the unticked check box. The SetChildIndex calls bring textBoxMsg to the front of
        /// the z-order.
        /// </summary>
        private void InitializeComponent() {
            this.textBoxMsg = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxMfaKeyVaultUri = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.buttonTestMfaKeyVault = new System.Windows.Forms.Button();
            this.checkBoxUseAzureKeyVault = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxApiKeyVaultUri = new System.Windows.Forms.TextBox();
            this.buttonTestApiKeyVault = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonCopyKeyVaultHelpLinkOnPrem2 = new System.Windows.Forms.Button();
            this.buttonCopyKeyVaultHelpLinkOnPrem1 = new System.Windows.Forms.Button();
            this.linkLabelKeyVaultHelpLinkOnPrem2 = new System.Windows.Forms.LinkLabel();
            this.linkLabelKeyVaultHelpLinkOnPrem1 = new System.Windows.Forms.LinkLabel();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonCopyKeyVaultHelpLink = new System.Windows.Forms.Button();
            this.linkLabelKeyVaultHelpLink = new System.Windows.Forms.LinkLabel();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxMsg
            // 
            this.textBoxMsg.BackColor = System.Drawing.Color.White;
            this.textBoxMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxMsg.Location = new System.Drawing.Point(11, 15);
            this.textBoxMsg.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxMsg.Multiline = true;
            this.textBoxMsg.Name = "textBoxMsg";
            this.textBoxMsg.ReadOnly = true;
            this.textBoxMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMsg.Size = new System.Drawing.Size(736, 74);
            this.textBoxMsg.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 281);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(276, 16);
            this.label3.TabIndex = 16;
            this.label3.Text = "* Requires Managed Identity Assigned  to VM";
            // 
            // textBoxMfaKeyVaultUri
            // 
            this.textBoxMfaKeyVaultUri.Enabled = false;
            this.textBoxMfaKeyVaultUri.Location = new System.Drawing.Point(199, 41);
            this.textBoxMfaKeyVaultUri.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxMfaKeyVaultUri.MaxLength = 50;
            this.textBoxMfaKeyVaultUri.Name = "textBoxMfaKeyVaultUri";
            this.textBoxMfaKeyVaultUri.Size = new System.Drawing.Size(359, 22);
            this.textBoxMfaKeyVaultUri.TabIndex = 0;
            this.textBoxMfaKeyVaultUri.TextChanged += new System.EventHandler(this.textBoxMfaKeyVaultUri_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(11, 41);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(165, 16);
            this.label8.TabIndex = 10;
            this.label8.Text = "Mfa Server Key Vault URI:*";
            // 
            // buttonTestMfaKeyVault
            // 
            this.buttonTestMfaKeyVault.Enabled = false;
            this.buttonTestMfaKeyVault.Location = new System.Drawing.Point(565, 37);
            this.buttonTestMfaKeyVault.Name = "buttonTestMfaKeyVault";
            this.buttonTestMfaKeyVault.Size = new System.Drawing.Size(156, 30);
            this.buttonTestMfaKeyVault.TabIndex = 1;
            this.buttonTestMfaKeyVault.Text = "Test Connection";
            this.buttonTestMfaKeyVault.UseVisualStyleBackColor = true;
            this.buttonTestMfaKeyVault.Click += new System.EventHandler(this.buttonTestKeyVault_Click);
            // 
            // checkBoxUseAzureKeyVault
            // 
            this.checkBoxUseAzureKeyVault.AutoSize = true;
            this.checkBoxUseAzureKeyVault.Location = new System.Drawing.Point(14, 0);
            this.checkBoxUseAzureKeyVault.Name = "checkBoxUseAzureKeyVault";
            this.checkBoxUseAzureKeyVault.Size = new System.Drawing.Size(150, 20);
            this.checkBoxUseAzureKeyVault.TabIndex = 19;
            this.checkBoxUseAzureKeyVault.Text = "Use Azure Key Vault";
            this.checkBoxUseAzureKeyVault.UseVisualStyleBackColor = true;
            this.checkBoxUseAzureKeyVault.CheckedChanged += new System.EventHandler(this.checkBoxUseAzureKeyVault_CheckedChanged);
            this.checkBoxUseAzureKeyVault.Click += new System.EventHandler(this.checkBoxUseAzureKeyVault_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 74);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 16);
            this.label1.TabIndex = 21;
            this.label1.Text = "Api Server Key Vault URI:*";
            // 
            // textBoxApiKeyVaultUri
            // 
            this.textBoxApiKeyVaultUri.Enabled = false;
            this.textBoxApiKeyVaultUri.Location = new System.Drawing.Point(199, 68);
            this.textBoxApiKeyVaultUri.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxApiKeyVaultUri.MaxLength = 50;
            this.textBoxApiKeyVaultUri.Name = "textBoxApiKeyVaultUri";
            this.textBoxApiKeyVaultUri.Size = new System.Drawing.Size(359, 22);
            this.textBoxApiKeyVaultUri.TabIndex = 2;
            // 
            // buttonTestApiKeyVault
            // 
            this.buttonTestApiKeyVault.Enabled = false;
            this.buttonTestApiKeyVault.Location = new System.Drawing.Point(565, 67);
            this.buttonTestApiKeyVault.Name = "buttonTestApiKeyVault";
            this.buttonTestApiKeyVault.Size = new System.Drawing.Size(156, 30);
            this.buttonTestApiKeyVault.TabIndex = 3;
            this.buttonTestApiKeyVault.Text = "Test Connection";
            this.buttonTestApiKeyVault.UseVisualStyleBackColor = true;
            this.buttonTestApiKeyVault.Click += new System.EventHandler(this.buttonTestApiKeyVault_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxApiKeyVaultUri);
            this.groupBox1.Controls.Add(this.buttonCopyKeyVaultHelpLinkOnPrem2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.buttonCopyKeyVaultHelpLinkOnPrem1);
            this.groupBox1.Controls.Add(this.linkLabelKeyVaultHelpLinkOnPrem2);
            this.groupBox1.Controls.Add(this.linkLabelKeyVaultHelpLinkOnPrem1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.buttonTestApiKeyVault);
            this.groupBox1.Controls.Add(this.buttonCopyKeyVaultHelpLink);
            this.groupBox1.Controls.Add(this.linkLabelKeyVaultHelpLink);
            this.groupBox1.Controls.Add(this.buttonTestMfaKeyVault);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.textBoxMfaKeyVaultUri);
            this.groupBox1.Controls.Add(this.checkBoxUseAzureKeyVault);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(14, 110);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(727, 312);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // buttonCopyKeyVaultHelpLinkOnPrem2
            // 
            this.buttonCopyKeyVaultHelpLinkOnPrem2.Location = new System.Drawing.Point(621, 233);
            this.buttonCopyKeyVaultHelpLinkOnPrem2.Name = "buttonCopyKeyVaultHelpLinkOnPrem2";
            this.buttonCopyKeyVaultHelpLinkOnPrem2.Size = new System.Drawing.Size(85, 30);
            this.buttonCopyKeyVaultHelpLinkOnPrem2.TabIndex = 9;
            this.buttonCopyKeyVaultHelpLinkOnPrem2.Text = "Copy Link";
            this.buttonCopyKeyVaultHelpLinkOnPrem2.UseVisualStyleBackColor = true;
            this.buttonCopyKeyVaultHelpLinkOnPrem2.Click += new System.EventHandler(this.buttonCopyKeyVaultHelpLinkOnPrem2_Click);
            // 
            // buttonCopyKeyVaultHelpLinkOnPrem1
            // 
            this.buttonCopyKeyVaultHelpLinkOnPrem1.Location = new System.Drawing.Point(621, 197);
            this.buttonCopyKeyVaultHelpLinkOnPrem1.Name = "buttonCopyKeyVaultHelpLinkOnPrem1";
            this.buttonCopyKeyVaultHelpLinkOnPrem1.Size = new System.Drawing.Size(85, 30);
            this.buttonCopyKeyVaultHelpLinkOnPrem1.TabIndex = 7;
            this.buttonCopyKeyVaultHelpLinkOnPrem1.Text = "Copy Link";
            this.buttonCopyKeyVaultHelpLinkOnPrem1.UseVisualStyleBackColor = true;
            this.buttonCopyKeyVaultHelpLinkOnPrem1.Click += new System.EventHandler(this.buttonCopyKeyVaultHelpLinkOnPrem1_Click);
            // 
            // linkLabelKeyVaultHelpLinkOnPrem2
            // 
            this.linkLabelKeyVaultHelpLinkOnPrem2.AutoSize = true;
            this.linkLabelKeyVaultHelpLinkOnPrem2.Location = new System.Drawing.Point(11, 236);
            this.linkLabelKeyVaultHelpLinkOnPrem2.Name = "linkLabelKeyVaultHelpLinkOnPrem2";
            this.linkLabelKeyVaultHelpLinkOnPrem2.Size = new System.Drawing.Size(480, 16);
            this.linkLabelKeyVaultHelpLinkOnPrem2.TabIndex = 8;
            this.linkLabelKeyVaultHelpLinkOnPrem2.TabStop = true;
            this.linkLabelKeyVaultHelpLinkOnPrem2.Text = "https://learn.microsoft.com/en-us/dotnet/api/azure.identity.environmentcredential";
            this.linkLabelKeyVaultHelpLinkOnPrem2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelKeyVaultHelpLinkOnPrem2_LinkClicked);
            // 
            // linkLabelKeyVaultHelpLinkOnPrem1
            // 
            this.linkLabelKeyVaultHelpLinkOnPrem1.AutoSize = true;
            this.linkLabelKeyVaultHelpLinkOnPrem1.Location = new System.Drawing.Point(11, 207);
            this.linkLabelKeyVaultHelpLinkOnPrem1.Name = "linkLabelKeyVaultHelpLinkOnPrem1";
            this.linkLabelKeyVaultHelpLinkOnPrem1.Size = new System.Drawing.Size(430, 16);
            this.linkLabelKeyVaultHelpLinkOnPrem1.TabIndex = 6;
            this.linkLabelKeyVaultHelpLinkOnPrem1.TabStop = true;
            this.linkLabelKeyVaultHelpLinkOnPrem1.Text = "https://learn.microsoft.com/en-us/azure/key-vault/general/authentication";
            this.linkLabelKeyVaultHelpLinkOnPrem1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelKeyVaultHelpLinkOnPrem1_LinkClicked);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 187);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(547, 16);
            this.label2.TabIndex = 27;
            this.label2.Text = "How do I create a Key Vault and authorize the PelreZa VM to use it from my data center?";
            // 
            // buttonCopyKeyVaultHelpLink
            // 
            this.buttonCopyKeyVaultHelpLink.Location = new System.Drawing.Point(621, 139);
            this.buttonCopyKeyVaultHelpLink.Name = "buttonCopyKeyVaultHelpLink";
            this.buttonCopyKeyVaultHelpLink.Size = new System.Drawing.Size(85, 30);
            this.buttonCopyKeyVaultHelpLink.TabIndex = 5;
            this.buttonCopyKeyVaultHelpLink.Text = "Copy Link";
            this.buttonCopyKeyVaultHelpLink.UseVisualStyleBackColor = true;
            this.buttonCopyKeyVaultHelpLink.Click += new System.EventHandler(this.buttonCopyKeyVaultHelpLink_Click);
            // 
            // linkLabelKeyVaultHelpLink
            // 
            this.linkLabelKeyVaultHelpLink.AutoSize = true;
            this.linkLabelKeyVaultHelpLink.Location = new System.Drawing.Point(11, 148);
            this.linkLabelKeyVaultHelpLink.Name = "linkLabelKeyVaultHelpLink";
            this.linkLabelKeyVaultHelpLink.Size = new System.Drawing.Size(503, 16);
            this.linkLabelKeyVaultHelpLink.TabIndex = 4;
            this.linkLabelKeyVaultHelpLink.TabStop = true;
            this.linkLabelKeyVaultHelpLink.Text = "https://learn.microsoft.com/en-us/azure/key-vault/general/tutorial-net-virtual-machine";
            this.linkLabelKeyVaultHelpLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelKeyVaultHelpLink_LinkClicked);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(22, 132);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 16);
            this.label5.TabIndex = 22;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 126);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(564, 16);
            this.label4.TabIndex = 21;
            this.label4.Text = "How do I create a Key Vault and authorize the PelreZa VM to use it in an Azure enviroment?";
            // 
            // FrmWizardPageKeyVault
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(760, 470);
            this.Controls.Add(this.textBoxMsg);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "FrmWizardPageKeyVault";
            this.Load += new System.EventHandler(this.FrmWizardPageKeyVault_Load);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.textBoxMsg, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Single status area shared by validation, connection tests, clipboard copies and browser
        /// launches; each writer replaces the earlier message.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxMsg;
        private System.Windows.Forms.TextBox textBoxMfaKeyVaultUri;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button buttonTestMfaKeyVault;
        private System.Windows.Forms.CheckBox checkBoxUseAzureKeyVault;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxApiKeyVaultUri;
        private System.Windows.Forms.Button buttonTestApiKeyVault;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.LinkLabel linkLabelKeyVaultHelpLink;
        private System.Windows.Forms.Button buttonCopyKeyVaultHelpLink;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.LinkLabel linkLabelKeyVaultHelpLinkOnPrem1;
        private System.Windows.Forms.LinkLabel linkLabelKeyVaultHelpLinkOnPrem2;
        private System.Windows.Forms.Button buttonCopyKeyVaultHelpLinkOnPrem2;
        private System.Windows.Forms.Button buttonCopyKeyVaultHelpLinkOnPrem1;
    }
}
