/*
 * Drives the wizard's SQL Server page through its named controls. Each test reads the outcome from
 * the page's message, the wizard's title or, after Finish, its settings. OpenWizard fills in the
 * server and the admin credentials for SQL Server authentication. Exists checks the server over a
 * separate connection, so drops made by the page can be confirmed. Some tests expect a database or
 * login to exist already, so those names must be on the server when it starts.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SurePassClassLib.Database;
using Xunit;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// The wizard's database page against the SQL Server stand-in that test.sh starts.
    /// </summary>
    public class DatabasePageTests
    {
        private static readonly string Admin = Environment.GetEnvironmentVariable("SQLSERVER_ADMIN");
        private static readonly string AdminPassword = Environment.GetEnvironmentVariable("SQLSERVER_ADMIN_PASSWORD");

        internal static FrmMain OpenWizard(string server = "127.0.0.1", string password = null)
        {
            var main = new FrmMain(null);
            main.Show();
            // DoEvents lets the shown form handle its pending messages, so its startup values are
            // in place before these fields overwrite them.
            Application.DoEvents();
            Ui.Find<ComboBox>(main, "comboBoxSqlServer").Text = server;
            // Index 1 leaves Windows authentication (index 0), so the user name and password below
            // are sent.
            Ui.Find<ComboBox>(main, "comboBoxAdminAuth").SelectedIndex = 1;
            Ui.Find<TextBox>(main, "textBoxAdminDatabaseUser").Text = Admin;
            Ui.Find<TextBox>(main, "textBoxAdminDatabasePassword").Text = password ?? AdminPassword;
            return main;
        }

        private static string TestConnection(FrmMain main)
        {
            Ui.Find<Button>(main, "buttonTestConnection").PerformClick();
            // The page's message is read from its FrmWizardCreateDatabase form.
            return Ui.Message(Ui.Find<Form>(main, "FrmWizardCreateDatabase"));
        }

        /// <summary>
        /// Runs a query as the admin on its own connection to master and returns ExecSqlScaler's
        /// answer; the finally block closes the connection even when the query throws.
        /// </summary>
        private static bool Exists(string sql)
        {
            var conn = new Connection();
            conn.Connect("127.0.0.1", "master", Admin, AdminPassword, 0);
            conn.OpenConnection();
            try
            {
                return SurePassClassLib.Util.ExecSqlScaler(conn, sql, 60);
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        [Fact]
        public void ThePageOpensWithItsLocalDefaults()
        {
            using var main = new FrmMain(null);
            main.Show();
            Application.DoEvents();

            var servers = Ui.Find<ComboBox>(main, "comboBoxSqlServer");
            Assert.Equal(new object[] { @"(local)\SQLEXPRESS", "(local)" }, servers.Items.Cast<object>());
            Assert.Equal(@"(local)\SQLEXPRESS", servers.Text);
            Assert.Equal("Windows Authentication", Ui.Find<ComboBox>(main, "comboBoxAdminAuth").SelectedItem);
            Assert.True(Ui.Find<TextBox>(main, "textBoxAdminDatabaseUser").ReadOnly);
            Assert.Equal("SQLServer Authentication", Ui.Find<ComboBox>(main, "comboBoxNewDatabaseAuthentication").SelectedItem);
            Assert.Equal("SurePassDB_2025", Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text);
            Assert.Equal("SPUser_2025", Ui.Find<TextBox>(main, "textBoxNewDatabaseUserName").Text);
        }

        [Fact]
        public void TestConnectionReportsSuccessOrTheFailure()
        {
            using var main = OpenWizard();
            Assert.Equal("Connection Successful! Authentication method=0", TestConnection(main));

            Ui.Find<ComboBox>(main, "comboBoxSqlServer").Text = @"(local)\SQLEXPRESS";
            // The same check, through the instance name rather than the address.
            Assert.Equal("Connection Successful! Authentication method=0", TestConnection(main));

            Ui.Find<TextBox>(main, "textBoxAdminDatabasePassword").Text = "wrong";
            string failed = TestConnection(main);
            // The message names 'sa', so SQLSERVER_ADMIN must be sa for this to pass.
            Assert.StartsWith("Connection FAILED. Error=Login failed for user 'sa'.", failed);
            Assert.Contains(@"I cannot connect to (local)\SQLEXPRESS.", failed);

            // Windows authentication cannot log in under Mono; the page reports it.
            Ui.Find<ComboBox>(main, "comboBoxAdminAuth").SelectedIndex = 0;
            Assert.StartsWith("Connection FAILED. Error=", TestConnection(main));
        }

        [Fact]
        public void TheFieldChecksStopTheTestAndRefillTheNames()
        {
            using var main = OpenWizard();
            var password = Ui.Find<TextBox>(main, "textBoxAdminDatabasePassword");
            password.Text = "";
            // Each empty field stops the test with its own prompt; the two name fields are then
            // refilled with their defaults.
            Assert.Equal("Please enter a Username & Password.", TestConnection(main));
            password.Text = AdminPassword;

            Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text = "";
            Assert.Equal("Please enter a SQLServer database name.", TestConnection(main));
            Assert.Equal("SurePassDB_2025", Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text);

            Ui.Find<TextBox>(main, "textBoxNewDatabaseUserName").Text = "";
            Assert.Equal("Please enter a SQLServer username. You can change this later to an gMsa.", TestConnection(main));
            Assert.Equal("SPUser_2025", Ui.Find<TextBox>(main, "textBoxNewDatabaseUserName").Text);
        }

        [Fact]
        public void NextMovesOnWhenNeitherTheDatabaseNorTheLoginExists()
        {
            using var main = OpenWizard();
            ((Button)main.NavigateNext).PerformClick();

            // The wizard's title tells which page is showing.
            Assert.Equal("Azure Key Vault", main.Text);
            Assert.True(main.NavigateFinish.Enabled);
        }

        [Fact]
        public void NextAsksBeforeDroppingAnExistingDatabaseAndLogin()
        {
            // A quote and a bracket in each name test the escaping. In the N'...' literal the
            // quote is doubled, so Sales']DB is looked up as N'Sales'']DB'. A DROP must double the
            // bracket instead, as in [Sales']]DB].
            const string database = "Sales']DB", login = "Sp'User]1";
            const string findDatabase = "SELECT name FROM sys.databases WHERE name = N'Sales'']DB'";
            const string findLogin = "SELECT name FROM master.sys.server_principals WHERE name = N'Sp''User]1'";
            using var main = OpenWizard();
            Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text = database;
            Ui.Find<TextBox>(main, "textBoxNewDatabaseUserName").Text = login;

            // Returns a getter for the text of the next message box, which is answered No, so the
            // page stays and nothing is dropped.
            Func<string> question = Ui.AnswerMessageBox("No");
            ((Button)main.NavigateNext).PerformClick();
            Assert.StartsWith("Database Exists", question());
            Assert.Contains("The database Sales']DB already exists.", question());
            Assert.Contains("The login Sp'User]1 already exists.", question());
            Assert.Equal("SQL Server Database", main.Text);
            Assert.True(Exists(findDatabase) && Exists(findLogin));

            // Answering Yes drops both and moves on.
            Ui.AnswerMessageBox("Yes");
            ((Button)main.NavigateNext).PerformClick();
            Assert.Equal("Azure Key Vault", main.Text);
            Assert.False(Exists(findDatabase) || Exists(findLogin));

            // Only the database exists: the login is left alone and nothing fails.
            using var other = OpenWizard();
            // Archive must exist on the server while the default login does not, so only a
            // database drop runs.
            Ui.Find<TextBox>(other, "textBoxNewDatabaseName").Text = "Archive";
            Ui.AnswerMessageBox("Yes");
            ((Button)other.NavigateNext).PerformClick();
            Assert.Equal("Azure Key Vault", other.Text);
            Assert.DoesNotContain("Error", Ui.Message(Ui.Find<Form>(other, "FrmWizardCreateDatabase")));
        }

        [Fact]
        public void FinishCarriesTheDatabaseSettings()
        {
            using var main = OpenWizard();
            Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text = "Orders";
            Ui.Find<TextBox>(main, "textBoxNewDatabaseUserName").Text = "OrdersUser";
            // Index 0 here comes back as NewDatabaseAuthType 1, while admin index 1 comes back as
            // 0: the settings' numbers are not list positions.
            Ui.Find<ComboBox>(main, "comboBoxNewDatabaseAuthentication").SelectedIndex = 0;
            ((Button)main.NavigateNext).PerformClick();
            ((Button)main.NavigateFinish).PerformClick();

            Assert.Equal(DialogResult.OK, main.DialogResult);
            var settings = main.Settings;
            Assert.Equal(("127.0.0.1", Admin, AdminPassword, 0), (settings.DatabaseServer, settings.AdminDatabaseUsername, settings.AdminDatabasePassword, settings.AdminDatabaseAuthType));
            Assert.Equal(("Orders", "OrdersUser", 1), (settings.NewDatabaseName, settings.NewDatabaseUsername, settings.NewDatabaseAuthType));
        }
    }
}
