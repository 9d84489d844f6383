/*
 * Wizard page that collects a SQL Server address, the admin credentials and authentication mode
 * used to reach it, and the name, login and authentication mode of the database to be created,
 * then copies them into the installer settings through GetSettings. If Azure settings are supplied
 * before the page loads, the fields are filled from them and locked; otherwise local server
 * choices and default names are offered. Leaving the page runs AllowKillFocus, which validates the
 * fields, opens an admin connection to master, checks whether the chosen database or login already
 * exists and offers to drop them. The _connection flag carries the result of the last connection
 * test between the Test Connection button and AllowKillFocus, and is cleared whenever the admin
 * authentication choice changes.
 */
using System;
using System.Windows.Forms;
using SurePassClassLib.Database;
using SurePassClassLib.Extensions;

namespace AdminCustomInstall.WizardPages
{
    /// <summary>
    /// This is the database connection form for the server. It requires a Sql Server user (usually sa user)
    /// and a database name. If the database or login already exists the user is asked whether to drop it.
    /// </summary>
    public partial class FrmWizardCreateDatabase : Wizard.FrmWizardPageTemplate
    {
        /// <summary>
        /// Default database name used on load and written back by CheckControls when the name field
        /// is left empty.
        /// </summary>
        private const string MDefaultDatabaseName = "SurePassDB_2025";
        /// <summary>
        /// Default login name used on load and written back by CheckControls when the user name
        /// field is empty and SQL or Azure authentication is chosen.
        /// </summary>
        private readonly string _mDefaultDatabaseUserName = "SPUser_2025";
        public FrmMain.InstallEnvironment InstallationEnvironment { get; set; } = FrmMain.InstallEnvironment.Unknown;

        /// <summary>
        /// These texts are both the combo box items and the values that SelectedItem is compared
        /// against, so editing one changes how the authentication type is mapped to 0 or 1.
        /// </summary>
        private const string WindowsAuth = "Windows Authentication";
        private const string WindowsAuthNeedAccount = "Windows Authentication - REQUIRES MSA OR gMSA";
        private const string SqlServerAuth = "SQLServer Authentication";
        private const string SqlAzureAuth = "Azure SQL Authentication";
        private const string SqlServerExpressLocal = @"(local)\SQLEXPRESS";
        private const string SqlServerLocal = @"(local)";

        /// <summary>
        /// True only after TestConnection has opened a connection with the current settings;
        /// cleared by a failed test, an exception while leaving the page, or a change of admin
        /// authentication.
        /// </summary>
        private bool _connection = false;

        /// <summary>
        /// In the drop templates the placeholder sits inside an outer pair of brackets, so
        /// replacing [[DBDATABASE]] with My]]DB turns [[[DBDATABASE]]] into [My]]DB], a
        /// bracket-quoted identifier.
        /// </summary>
        private readonly string _sqlDropDatabase = "DROP DATABASE [[[DBDATABASE]]];";
        /// <summary>
        /// The lookup templates put the name inside an N'...' string literal, so their values are
        /// escaped with EscapeSqlLiteral rather than EscapeSqlIdentifier.
        /// </summary>
        private readonly string _sqlLookForDatabase = "SELECT name FROM sys.databases WHERE name = N'[[DBDATABASE]]';";
        private readonly string _sqlLookForLogin = "SELECT name FROM master.sys.server_principals WHERE name = N'[[DBLOGIN]]'";
        private readonly string _sqlDropLogin = "DROP LOGIN [[[DBLOGIN]]];";

        public FrmWizardCreateDatabase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null selects the local-install layout in the Load handler, so the setter must be used
        /// before the page loads.
        /// </summary>
        private AzureInfrastructureAsCodeSettings _azureConfigSettings = null;

        public AzureInfrastructureAsCodeSettings AzureInfrastructureAsCodeConfigSettings
        {
            set { _azureConfigSettings = value; }
        }

        public FrmWizardCreateDatabase(string title, bool previous, bool next, bool finish)
            : base(title, previous, next, finish)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps SQL Server and Azure SQL authentication to 0 and any other item to 1; it reads
        /// SelectedItem, which the Load handler sets, so it is meaningful only after the page has
        /// loaded.
        /// </summary>
        public int NewDatabaseAuthType
        {
            get
            {
                if (comboBoxNewDatabaseAuthentication.SelectedItem.Equals(SqlServerAuth)  || comboBoxNewDatabaseAuthentication.SelectedItem.Equals(SqlAzureAuth))
                    return 0;
                return 1;
            }
        }

        /// <summary>
        /// Same mapping for the admin combo box; GetAdminConnection passes this value to Connect
        /// and the status messages print it.
        /// </summary>
        public int MasterDatabaseAuthType
        {
            get
            {
                if (comboBoxAdminAuth.SelectedItem.Equals(SqlServerAuth) || comboBoxAdminAuth.SelectedItem.Equals(SqlAzureAuth))
                    return 0;
                return 1;
            }
        }
        /// <summary>
        /// Copies the page's fields into the installer settings, using the same 0 or 1 mapping as
        /// the two auth type properties.
        /// </summary>
        public void GetSettings(SystemInstaller.InstallationSettings settings)
        {
            settings.DatabaseServer = comboBoxSqlServer.Text;
            settings.AdminDatabaseUsername = textBoxAdminDatabaseUser.Text;
            settings.AdminDatabasePassword = textBoxAdminDatabasePassword.Text;
            settings.AdminDatabaseAuthType = (comboBoxAdminAuth.SelectedItem.Equals(SqlServerAuth) || comboBoxAdminAuth.SelectedItem.Equals(SqlAzureAuth) ) ? 0 : 1;

            settings.NewDatabaseName = textBoxNewDatabaseName.Text;
            settings.NewDatabaseUsername = textBoxNewDatabaseUserName.Text;
            settings.NewDatabaseAuthType = (comboBoxNewDatabaseAuthentication.SelectedItem.Equals(SqlServerAuth) || comboBoxNewDatabaseAuthentication.SelectedItem.Equals(SqlAzureAuth)) ? 0 : 1;
        }

        /// <summary>
        /// Prevents the close button from being displayed.
        /// </summary>
        private const int CpNoCloseButton = 0x200;

        /// <summary>
        /// Override the window creation so we can remove the X Box
        /// from the menubar
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams myCp = base.CreateParams;
                // OR-ing keeps the class style bits set by the base class and only adds the
                // no-close flag.
                myCp.ClassStyle = myCp.ClassStyle | CpNoCloseButton;
                return myCp;
            }
        }

        /// <summary>
        /// Returns false when validation fails, when the user declines a drop or a drop fails;
        /// otherwise it returns _connection, which is false if the test failed or any step threw.
        /// </summary>
        public override bool AllowKillFocus()
        {
            if (!CheckControls())
            {
                return false;
            }

            Connection conn = null;
            try
            {
                conn = GetAdminConnection();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error testing connection to server {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    return false;
                }

                // Without an earlier successful test, TestConnection opens the connection and sets
                // the flag; after one, the button handler has already closed its own connection,
                // so a fresh one is opened directly.
                if(!_connection) TestConnection(conn);
                else conn.OpenConnection();

                // TestConnection catches its own errors and clears the flag, so a failed test
                // skips the lookups and the method returns false.
                if (_connection)
                {

                    // Both lookups return false when they throw, so a lookup error is treated as
                    // the name not being in use.
                    bool databaseExists = IsDatabaseAlreadyInUse(conn);

                    bool loginExists = IsLogonUserAlreadyInUse(conn);

                    string errorMsg = string.Empty;

                    // With both existing, the two questions are joined in one message followed by
                    // the warning, and a single Yes applies to both drops.
                    if (databaseExists || loginExists)
                    {
                        
                        if (databaseExists)
                            errorMsg = "The database " + textBoxNewDatabaseName.Text + " already exists. Do you want to drop it and recreate it? It cannot be recovered.";

                        if (loginExists)
                            errorMsg += "The login " + textBoxNewDatabaseUserName.Text + " already exists. Do you want to drop it and recreate it? It cannot be recovered.";

                        errorMsg += "If you do not drop the database and login, the installation will fail. If you want to delete them manually then cancel now and restart afer you remove them. ";

                        DialogResult result = MessageBox.Show(errorMsg, "Database Exists",  MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result != DialogResult.Yes)
                        {
                            // Declining marks the page's DialogResult as Cancel and keeps the user
                            // on the page.
                            this.DialogResult = DialogResult.Cancel;
                            return false;
                        }

                        // The database is dropped first, and a failed drop stops here so the login
                        // is left in place. The login is dropped only when it exists, and a failed
                        // drop keeps the user on the page.
                        if (databaseExists)
                            if (!DropDatabase(conn)) 
                                return false;

                        if (loginExists)
                            if (!DropLoginUser(conn))
                                return false;

                    }
                }

            }
            catch (Exception e1)
            {
                // Any exception from building or opening the connection lands here and clears the
                // flag, so the next attempt runs a full test again.
                _connection = false;
                Util.SetMessageBoxError(textBoxMsg, "Connection FAILED. Error=" + e1.Message + ". I cannot connect to " + comboBoxSqlServer.Text + ". Please verify your account is permitted access to the server, your account credentials are valid, and your firewall is not preventing access.");
            }
            finally
            {
                // The lookups and drops turn the wait cursor on; the connection is used only here.
                this.UseWaitCursor = false;
                conn?.CloseConnection();
            }

            return _connection;
        }

        /// <summary>
        /// Fills the page before it is shown; the order matters because setting SelectedIndex
        /// raises SelectedIndexChanged, which reads the admin combo box.
        /// </summary>
        private void frmWizardPage10_Load(object sender, EventArgs e)
        {
            textBoxMsg.Text = "Please review and when you are ready click Next. ";

            if (_azureConfigSettings != null)
            {

                textBoxAdminDatabaseUser.Text = _azureConfigSettings.SqlAdministrator;
                textBoxAdminDatabaseUser.Enabled = false;
                textBoxAdminDatabasePassword.Enabled = false;
                textBoxAdminDatabasePassword.Text = _azureConfigSettings.SqlAdministratorPassword;

                // Strips the private-link part of the endpoint, so a name such as a.privatelink.b
                // becomes a.b.
                comboBoxSqlServer.Items.Add(_azureConfigSettings.SqlServerEndpoint.Replace(".privatelink", ""));
                comboBoxSqlServer.SelectedIndex = 0;

                // With only Azure SQL authentication offered, both auth type properties return 0
                // and credentials come from the locked fields.
                comboBoxAdminAuth.Items.Add(SqlAzureAuth);
                comboBoxAdminAuth.SelectedIndex = 0;

                comboBoxNewDatabaseAuthentication.Items.Add(SqlAzureAuth);
                comboBoxNewDatabaseAuthentication.SelectedIndex = 0;

                textBoxNewDatabaseUserName.Text = _azureConfigSettings.SqlUser;
                textBoxNewDatabaseName.Text = _azureConfigSettings.SqlDatabaseName;

                textBoxNewDatabaseName.Enabled = false;
                textBoxNewDatabaseUserName.Enabled = false;
            }
            else
            {

                comboBoxSqlServer.Items.Add(SqlServerExpressLocal);
                comboBoxSqlServer.Items.Add(SqlServerLocal);
                comboBoxSqlServer.SelectedIndex = 0;

                comboBoxAdminAuth.Items.Add(WindowsAuth);
                comboBoxAdminAuth.Items.Add(SqlServerAuth);
                comboBoxAdminAuth.Items.Add(SqlAzureAuth);
                // Index 0 is Windows authentication, and its change handler keeps the admin user
                // and password read-only, as the designer also sets them.
                comboBoxAdminAuth.SelectedIndex = 0;

                comboBoxNewDatabaseAuthentication.Items.Add(WindowsAuthNeedAccount);
                comboBoxNewDatabaseAuthentication.Items.Add(SqlServerAuth);
                comboBoxNewDatabaseAuthentication.Items.Add(SqlAzureAuth);
                // Index 1 is SQL Server authentication, so NewDatabaseAuthType returns 0 and
                // CheckControls requires a user name.
                comboBoxNewDatabaseAuthentication.SelectedIndex = 1;
                
                textBoxNewDatabaseUserName.Text = _mDefaultDatabaseUserName;
                textBoxNewDatabaseName.Text = MDefaultDatabaseName;

                textBoxMsg.Text = "Enter the SQLServer Setup Credentials (to create the SurePassID database) and SurePassID SQLServer Database settings for the MFA server access.";
            }

        }

        /// <summary>
        /// Locks the admin user and password fields and greys their labels for Windows
        /// authentication, and unlocks them for the SQL and Azure choices.
        /// </summary>
        private void comboBoxAuth_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new authentication choice invalidates any earlier test, forcing AllowKillFocus to
            // test again.
            _connection = false;

            if (comboBoxAdminAuth.SelectedItem.Equals(WindowsAuth))
            {
                textBoxAdminDatabasePassword.ReadOnly = true;
                textBoxAdminDatabaseUser.ReadOnly = true;
                labelDatabasePassword.ForeColor = System.Drawing.Color.Gray;
                labelDatabaseUser.ForeColor = System.Drawing.Color.Gray;
            }
            else
            {
                textBoxAdminDatabasePassword.ReadOnly = false;
                textBoxAdminDatabaseUser.ReadOnly = false;
                labelDatabasePassword.ForeColor = System.Drawing.Color.Black;
                labelDatabaseUser.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Lets the form close only when the user closes it; closes from other causes, such as an
        /// owner form or application exit, are cancelled.
        /// </summary>
        private void frmWizardPage10_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure sets the message and returns false; the empty
        /// name fields are refilled with defaults so the next attempt can pass.
        /// </summary>
        private bool CheckControls()
        {
            if (comboBoxSqlServer.Text.IsNullOrEmpty())
            {
                Util.SetMessageBoxError(textBoxMsg, "Please enter a SQL Server..");
                return false;
            }

            // Admin credentials are required only for SQL Server and Azure SQL authentication;
            // Windows authentication may leave them empty.
            if (comboBoxAdminAuth.SelectedItem.Equals(SqlServerAuth) || comboBoxAdminAuth.SelectedItem.Equals(SqlAzureAuth))
            {
                if (string.IsNullOrEmpty(textBoxAdminDatabaseUser.Text) || string.IsNullOrEmpty(textBoxAdminDatabasePassword.Text))
                {
                    Util.SetMessageBoxError(textBoxMsg, "Please enter a Username & Password.");
                    return false;
                }
            }
            if (string.IsNullOrEmpty(textBoxNewDatabaseName.Text))
            {
                Util.SetMessageBoxError(textBoxMsg, "Please enter a SQLServer database name.");
                textBoxNewDatabaseName.Text = MDefaultDatabaseName;
                return false;
            }
            // A login name is required only when the new database uses SQL or Azure
            // authentication; with Windows authentication it may be empty.
            if (NewDatabaseAuthType == 0)
            {
                if (string.IsNullOrEmpty(textBoxNewDatabaseUserName.Text))
                {

                    Util.SetMessageBoxError(textBoxMsg, "Please enter a SQLServer username. You can change this later to an gMsa.");
                    textBoxNewDatabaseUserName.Text = _mDefaultDatabaseUserName;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Always targets master, because the lookups read server-wide catalogs and SQL Server
        /// cannot drop a database that is the connection's current one.
        /// </summary>
        private Connection GetAdminConnection()
        {
            string username = textBoxAdminDatabaseUser.Text;
            string password = textBoxAdminDatabasePassword.Text;
            Connection conn = new Connection();
            conn.Connect(comboBoxSqlServer.Text, "master", username, password, MasterDatabaseAuthType);
            return conn;
        }
        /// <summary>
        /// Opens the connection and leaves it open on success; callers close it. It reports the
        /// result in the message box and stores it in _connection instead of throwing.
        /// </summary>
        private void TestConnection(Connection conn)
        {
            try
            {
                buttonTestConnection.Enabled = false;
                this.UseWaitCursor = true;
                // Pumps pending messages so the disabled button and wait cursor appear before the
                // blocking open.
                Application.DoEvents();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error testing connection to server {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    _connection = false;
                    return;
                }

                conn.OpenConnection();

                Util.SetMessageBoxSuccess(textBoxMsg, $"Connection Successful! Authentication method={MasterDatabaseAuthType}");
                _connection = true;

            }
            catch (Exception e)
            {
                _connection = false;
                Util.SetMessageBoxError(textBoxMsg, $"Connection FAILED. Error={e.Message}. I cannot connect to {comboBoxSqlServer.Text}. Please verify your account is permitted access to the server, your account credentials are valid, and your firewall is not preventing access.");
            }
            finally
            {
                buttonTestConnection.Enabled = true;
                this.UseWaitCursor = false;
            }

           
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside an N'...' literal, for example O'Brien
        /// becomes O''Brien; null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets so the value stays inside a [...] identifier, for example a]b
        /// becomes a]]b.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value?.Replace("]", "]]");
        }

        /// <summary>
        /// Returns the result of ExecSqlScaler for the sys.databases query on the name; any
        /// exception is reported in the message box and yields false.
        /// </summary>
        private bool IsDatabaseAlreadyInUse(Connection conn)
        {
            try
            {
                this.UseWaitCursor = true;
                Application.DoEvents();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error Searching for database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    return false;
                }
                // For a name such as O'Brien the query ends with WHERE name = N'O''Brien';.
                return SurePassClassLib.Util.ExecSqlScaler(conn, _sqlLookForDatabase.Replace("[[DBDATABASE]]", EscapeSqlLiteral(textBoxNewDatabaseName.Text)), 60);
            }
            catch (Exception e)
            {
                Util.SetMessageBoxSuccess(textBoxMsg, $"Error Searching for database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error={e.Message}  ");
            }
            return false;
        }

        /// <summary>
        /// Works like the database lookup, but searches server principals in master for the login
        /// name.
        /// </summary>
        private bool IsLogonUserAlreadyInUse(Connection conn)
        {
            try
            {
                this.UseWaitCursor = true;
                Application.DoEvents();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error searching for login {textBoxNewDatabaseUserName.Text} in database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    return false;
                }
                return SurePassClassLib.Util.ExecSqlScaler(conn, _sqlLookForLogin.Replace("[[DBLOGIN]]", EscapeSqlLiteral(textBoxNewDatabaseUserName.Text)), 60);
            }
            catch (Exception e)
            {
                Util.SetMessageBoxSuccess(textBoxMsg, $"Error looking for login {textBoxNewDatabaseUserName.Text} in database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error={e.Message}  ");
            }
            return false;
        }

        /// <summary>
        /// Returns true only when ExecSql completes without throwing; an error is reported and
        /// yields false, which stops AllowKillFocus before the login is dropped.
        /// </summary>
        private bool DropDatabase(Connection conn)
        {
            try
            {
                this.UseWaitCursor = true;
                Application.DoEvents();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error Searching for database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    return false;
                }
                // The name goes through EscapeSqlIdentifier, so the statement ends as DROP
                // DATABASE [name]; with any closing bracket doubled.
                SurePassClassLib.Util.ExecSql(conn, _sqlDropDatabase.Replace("[[DBDATABASE]]", EscapeSqlIdentifier(textBoxNewDatabaseName.Text)), 60);
                return true;
            }
            catch (Exception e)
            {
                Util.SetMessageBoxSuccess(textBoxMsg, $"Error searching for database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error={e.Message}  ");
            }
            return false;
        }

        /// <summary>
        /// Drops the server login the same way; false on an exception keeps the user on the page.
        /// </summary>
        private bool DropLoginUser(Connection conn)
        {
            try
            {
                this.UseWaitCursor = true;
                Application.DoEvents();
                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error searching for login {textBoxNewDatabaseUserName.Text} in database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    return false;
                }
                SurePassClassLib.Util.ExecSql(conn, _sqlDropLogin.Replace("[[DBLOGIN]]", EscapeSqlIdentifier(textBoxNewDatabaseUserName.Text)), 60);
                return true;
            }
            catch (Exception e)
            {
                Util.SetMessageBoxSuccess(textBoxMsg, $"Error removing login {textBoxNewDatabaseUserName.Text} in database {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error={e.Message}  ");
            }
            return false;
        }

        /// <summary>
        /// Validates, tests with a fresh admin connection, then closes it; a success leaves
        /// _connection true so AllowKillFocus opens a new connection without testing again.
        /// </summary>
        private void buttonTestConnection_Click(object sender, EventArgs e)
        {
            if (!CheckControls())
            {
                return;
            }

            try
            {
                var conn = GetAdminConnection();

                if (conn == null)
                {
                    Util.SetMessageBoxSuccess(textBoxMsg, $"Error testing connection to server {textBoxNewDatabaseName.Text} Authentication method={MasterDatabaseAuthType}. Error=Connection not provided");
                    _connection = false;
                    return;
                }

                TestConnection(conn);
                // TestConnection leaves a successful connection open, so it is closed here.
                conn.CloseConnection();

            }
            catch (Exception e1)
            {
                _connection = false;
                Util.SetMessageBoxError(textBoxMsg, "Connection FAILED. Error=" + e1.Message + ". I cannot connect to " + comboBoxSqlServer.Text + ". Please verify your account is permitted access to the server, your account credentials are valid, and your firewall is not preventing access.");
            }
        }

        /// <summary>
        /// Sets only the admin user field and its label, and decides from the admin authentication
        /// choice, not from the new database combo box that raised the event.
        /// </summary>
        private void comboBoxNewDatabaseAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (comboBoxAdminAuth.SelectedItem)
            {
                case WindowsAuth:
                    {
                        textBoxAdminDatabaseUser.ReadOnly = true;
                        labelDatabaseUser.ForeColor = System.Drawing.Color.Gray;
                        break;
                    }
                default:
                    {
                        textBoxAdminDatabaseUser.ReadOnly = false;
                        labelDatabaseUser.ForeColor = System.Drawing.Color.Black;
                        break;
                    }
            }
        }
    }
}
