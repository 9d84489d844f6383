namespace AdminCustomInstall.WizardPages
{
    partial class FrmWizardCreateDatabase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxSqlServer = new System.Windows.Forms.ComboBox();
            this.buttonTestConnection = new System.Windows.Forms.Button();
            this.comboBoxAdminAuth = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.textBoxAdminDatabasePassword = new System.Windows.Forms.TextBox();
            this.labelDatabasePassword = new System.Windows.Forms.Label();
            this.labelDatabaseUser = new System.Windows.Forms.Label();
            this.textBoxAdminDatabaseUser = new System.Windows.Forms.TextBox();
            this.textBoxMsg = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.comboBoxNewDatabaseAuthentication = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxNewDatabaseUserName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxNewDatabaseName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.comboBoxSqlServer);
            this.groupBox1.Controls.Add(this.buttonTestConnection);
            this.groupBox1.Controls.Add(this.comboBoxAdminAuth);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.textBoxAdminDatabasePassword);
            this.groupBox1.Controls.Add(this.labelDatabasePassword);
            this.groupBox1.Controls.Add(this.labelDatabaseUser);
            this.groupBox1.Controls.Add(this.textBoxAdminDatabaseUser);
            this.groupBox1.Location = new System.Drawing.Point(13, 78);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(699, 178);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "SQLServer Setup Credentials";
            // 
            // comboBoxSqlServer
            // 
            this.comboBoxSqlServer.FormattingEnabled = true;
            this.comboBoxSqlServer.Location = new System.Drawing.Point(164, 29);
            this.comboBoxSqlServer.Name = "comboBoxSqlServer";
            this.comboBoxSqlServer.Size = new System.Drawing.Size(382, 24);
            this.comboBoxSqlServer.TabIndex = 0;
            // 
            // buttonTestConnection
            // 
            this.buttonTestConnection.Location = new System.Drawing.Point(515, 129);
            this.buttonTestConnection.Margin = new System.Windows.Forms.Padding(4);
            this.buttonTestConnection.Name = "buttonTestConnection";
            this.buttonTestConnection.Size = new System.Drawing.Size(159, 28);
            this.buttonTestConnection.TabIndex = 3;
            this.buttonTestConnection.Text = "Test Connection";
            this.buttonTestConnection.UseVisualStyleBackColor = true;
            this.buttonTestConnection.Click += new System.EventHandler(this.buttonTestConnection_Click);
            // 
            // comboBoxAdminAuth
            // 
            this.comboBoxAdminAuth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAdminAuth.FormattingEnabled = true;
            this.comboBoxAdminAuth.Location = new System.Drawing.Point(164, 65);
            this.comboBoxAdminAuth.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxAdminAuth.Name = "comboBoxAdminAuth";
            this.comboBoxAdminAuth.Size = new System.Drawing.Size(301, 24);
            this.comboBoxAdminAuth.TabIndex = 1;
            this.comboBoxAdminAuth.SelectedIndexChanged += new System.EventHandler(this.comboBoxAuth_SelectedIndexChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(14, 69);
            this.label14.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(128, 16);
            this.label14.TabIndex = 15;
            this.label14.Text = "User Authentication: ";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(14, 37);
            this.label13.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(119, 16);
            this.label13.TabIndex = 15;
            this.label13.Text = "SQLServer Server:";
            // 
            // textBoxAdminDatabasePassword
            // 
            this.textBoxAdminDatabasePassword.Location = new System.Drawing.Point(164, 129);
            this.textBoxAdminDatabasePassword.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdminDatabasePassword.Name = "textBoxAdminDatabasePassword";
            this.textBoxAdminDatabasePassword.ReadOnly = true;
            this.textBoxAdminDatabasePassword.Size = new System.Drawing.Size(301, 22);
            this.textBoxAdminDatabasePassword.TabIndex = 2;
            this.textBoxAdminDatabasePassword.UseSystemPasswordChar = true;
            // 
            // labelDatabasePassword
            // 
            this.labelDatabasePassword.AutoSize = true;
            this.labelDatabasePassword.ForeColor = System.Drawing.Color.Gray;
            this.labelDatabasePassword.Location = new System.Drawing.Point(14, 129);
            this.labelDatabasePassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDatabasePassword.Name = "labelDatabasePassword";
            this.labelDatabasePassword.Size = new System.Drawing.Size(111, 16);
            this.labelDatabasePassword.TabIndex = 2;
            this.labelDatabasePassword.Text = "Admin Password:";
            // 
            // labelDatabaseUser
            // 
            this.labelDatabaseUser.AutoSize = true;
            this.labelDatabaseUser.ForeColor = System.Drawing.Color.Gray;
            this.labelDatabaseUser.Location = new System.Drawing.Point(14, 99);
            this.labelDatabaseUser.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDatabaseUser.Name = "labelDatabaseUser";
            this.labelDatabaseUser.Size = new System.Drawing.Size(114, 16);
            this.labelDatabaseUser.TabIndex = 1;
            this.labelDatabaseUser.Text = "Admin Username:";
            // 
            // textBoxAdminDatabaseUser
            // 
            this.textBoxAdminDatabaseUser.ForeColor = System.Drawing.SystemColors.WindowText;
            this.textBoxAdminDatabaseUser.Location = new System.Drawing.Point(164, 97);
            this.textBoxAdminDatabaseUser.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdminDatabaseUser.Name = "textBoxAdminDatabaseUser";
            this.textBoxAdminDatabaseUser.ReadOnly = true;
            this.textBoxAdminDatabaseUser.Size = new System.Drawing.Size(301, 22);
            this.textBoxAdminDatabaseUser.TabIndex = 1;
            // 
            // textBoxMsg
            // 
            this.textBoxMsg.BackColor = System.Drawing.Color.White;
            this.textBoxMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxMsg.Location = new System.Drawing.Point(13, 13);
            this.textBoxMsg.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxMsg.Multiline = true;
            this.textBoxMsg.Name = "textBoxMsg";
            this.textBoxMsg.ReadOnly = true;
            this.textBoxMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMsg.Size = new System.Drawing.Size(700, 57);
            this.textBoxMsg.TabIndex = 5;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboBoxNewDatabaseAuthentication);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.textBoxNewDatabaseUserName);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.textBoxNewDatabaseName);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(13, 263);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(700, 135);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "SurePassID SQLServer Database";
            // 
            // comboBoxNewDatabaseAuthentication
            // 
            this.comboBoxNewDatabaseAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNewDatabaseAuthentication.FormattingEnabled = true;
            this.comboBoxNewDatabaseAuthentication.Location = new System.Drawing.Point(174, 32);
            this.comboBoxNewDatabaseAuthentication.Margin = new System.Windows.Forms.Padding(4);
            this.comboBoxNewDatabaseAuthentication.Name = "comboBoxNewDatabaseAuthentication";
            this.comboBoxNewDatabaseAuthentication.Size = new System.Drawing.Size(422, 24);
            this.comboBoxNewDatabaseAuthentication.TabIndex = 0;
            this.comboBoxNewDatabaseAuthentication.SelectedIndexChanged += new System.EventHandler(this.comboBoxNewDatabaseAuthentication_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(24, 35);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 16);
            this.label3.TabIndex = 17;
            this.label3.Text = "User Authentication: ";
            // 
            // textBoxNewDatabaseUserName
            // 
            this.textBoxNewDatabaseUserName.Location = new System.Drawing.Point(174, 100);
            this.textBoxNewDatabaseUserName.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxNewDatabaseUserName.Name = "textBoxNewDatabaseUserName";
            this.textBoxNewDatabaseUserName.Size = new System.Drawing.Size(500, 22);
            this.textBoxNewDatabaseUserName.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(24, 101);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(142, 16);
            this.label2.TabIndex = 19;
            this.label2.Text = "Database User Name:";
            // 
            // textBoxNewDatabaseName
            // 
            this.textBoxNewDatabaseName.Location = new System.Drawing.Point(174, 66);
            this.textBoxNewDatabaseName.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxNewDatabaseName.Name = "textBoxNewDatabaseName";
            this.textBoxNewDatabaseName.Size = new System.Drawing.Size(500, 22);
            this.textBoxNewDatabaseName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 68);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 16);
            this.label1.TabIndex = 18;
            this.label1.Text = "Database Name:";
            // 
            // FrmWizardCreateDatabase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(725, 466);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.textBoxMsg);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Margin = new System.Windows.Forms.Padding(5);
            this.Name = "FrmWizardCreateDatabase";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmWizardPage10_FormClosing);
            this.Load += new System.EventHandler(this.frmWizardPage10_Load);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.textBoxMsg, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox comboBoxAdminAuth;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBoxAdminDatabasePassword;
        private System.Windows.Forms.Label labelDatabasePassword;
        private System.Windows.Forms.Label labelDatabaseUser;
        private System.Windows.Forms.TextBox textBoxAdminDatabaseUser;
        private System.Windows.Forms.TextBox textBoxMsg;
        private System.Windows.Forms.Button buttonTestConnection;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxNewDatabaseName;
        private System.Windows.Forms.TextBox textBoxNewDatabaseUserName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBoxNewDatabaseAuthentication;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxSqlServer;
    }
}
