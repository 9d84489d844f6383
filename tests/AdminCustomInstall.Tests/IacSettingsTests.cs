/*
 * Tests for the Azure infrastructure-as-code settings. Each instance copies the IacData tree into
 * a new temporary root, so tests can rewrite the JSON and script files freely. A settings object
 * built with fixed org, environment and region values fills in SQL admin, key vault and admin
 * whitelist values, writes them into the parameter files, and loads them back. Other tests check
 * the resource names derived from the SQL endpoint, the placeholder replacement in the deploy
 * scripts, and the main wizard's start-up from the two folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using KeyVaultType = AdminCustomInstall.AzureInfrastructureAsCodeSettings.KeyVaultType;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// The Azure infrastructure-as-code settings on a copy of the small parameter files in IacData.
    /// </summary>
    public class IacSettingsTests
    {
        /// <summary>
        /// The config side of the copy, which holds the bicep and params files.
        /// </summary>
        private readonly string _config;
        /// <summary>
        /// The dist side of the copy, where the deploy scripts are written.
        /// </summary>
        private readonly string _dist;

        public IacSettingsTests()
        {
            // xUnit creates a new instance for each test, so each test gets its own copy.
            string root = Path.Combine(Path.GetTempPath(), "iac-" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(TestPaths.Root, "tests/AdminCustomInstall.Tests/IacData");
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                // Strips the data folder and its separator, so the copy keeps the same relative
                // layout under root.
                string copy = Path.Combine(root, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            _config = Path.Combine(root, "config");
            _dist = Path.Combine(root, "dist");
        }

        /// <summary>
        /// The fixed values feed every derived name, for example "sql-abc-prod-usgv" for the SQL
        /// server.
        /// </summary>
        private AzureInfrastructureAsCodeSettings Settings() =>
            new(_config, _dist) { Org = "abc", Env = "prod", CommonRegion = "usgovvirginia", CommonRegionShort = "usgv" };

        /// <summary>
        /// Joins the path parts under the config folder and parses the file as JSON.
        /// </summary>
        private JObject Read(params string[] path) => JObject.Parse(File.ReadAllText(Path.Combine(new[] { _config }.Concat(path).ToArray())));

        [Fact]
        public void SqlAdminValuesAreFilledWhenMissingAndKeptWhenGood()
        {
            Assert.True(Settings().SetSqlAdminValues());
            JToken region = Read("bicep", "params", "prod", "mfa-common-region-data.jsonc")["parameters"]["common_region_data"]["value"];
            string password = (string)Read("params", "mfa-prod-sql-admin-password.json")["parameters"]["sql_administrator_password"]["value"];
            // The generated login is "mfa-admin_" followed by 15 letters or digits.
            Assert.Matches("^mfa-admin_[A-Za-z0-9]{15}$", (string)region["sql"]["sql_administrator_login"]);
            Assert.Equal("usgovvirginia", (string)region["common_region_name"]);
            // The generated password is 30 characters long.
            Assert.Equal(30, password.Length);

            // A second run must leave both the good login and the good password unchanged.
            Settings().SetSqlAdminValues();
            Assert.Equal(region.ToString(), Read("bicep", "params", "prod", "mfa-common-region-data.jsonc")["parameters"]["common_region_data"]["value"].ToString());
            Assert.Equal(password, (string)Read("params", "mfa-prod-sql-admin-password.json")["parameters"]["sql_administrator_password"]["value"]);

            // A password shorter than 30 characters counts as not set.
            File.WriteAllText(Path.Combine(_config, "params", "mfa-prod-sql-admin-password.json"), "{\"parameters\":{\"sql_administrator_password\":{\"value\":\"short\"}}}");
            Settings().SetSqlAdminValues();
            // A second run must therefore replace the short password with a new 30-character one.
            Assert.Equal(30, ((string)Read("params", "mfa-prod-sql-admin-password.json")["parameters"]["sql_administrator_password"]["value"]).Length);
        }

        [Fact]
        public void KeyVaultValuesAreWrittenAndLoadedBack()
        {
            var written = Settings();
            written.SetSqlAdminValues();
            Assert.True(written.SetKeyVaultValues());
            // The key, IV and salt are lowercase hex at two digits per byte: 32, 16 and 8 bytes.
            Assert.Matches("^[0-9a-f]{64}$", written.KeyVaultKey);
            Assert.Matches("^[0-9a-f]{32}$", written.KeyVaultIv);
            Assert.Matches("^[0-9a-f]{16}$", written.KeyVaultSalt);
            // The endpoint is built as sql-{Org}-{Env}-{short
            // region}.privatelink.database.usgovcloudapi.net.
            Assert.Equal("sql-abc-prod-usgv.privatelink.database.usgovcloudapi.net", written.SqlServerEndpoint);

            JToken mfa = Read("params", "kv-secrets-mfa-params.json")["parameters"]["kvSecrets"]["value"];
            // The MFA secrets file gets the server, database name and user taken from the
            // settings.
            Assert.Equal((written.SqlServerEndpoint, written.SqlDatabaseName, written.SqlUser), ((string)mfa["dbServer"], (string)mfa["dbName"], (string)mfa["dbUsername"]));
            // Single throws if the named secret is missing or appears more than once, so each
            // secret must be written exactly once.
            string Secret(JToken file, string name) => (string)file["secretList"].Single(s => (string)s["secretName"] == name)["secretValue"];
            Assert.Equal(written.KeyVaultKey, Secret(mfa, "kv-System-Key"));
            Assert.Equal(written.SqlDatabaseName, Secret(mfa, "kv-Connection-Database"));
            JToken api = Read("params", "kv-secrets-api-params.json")["parameters"]["kvSecrets"]["value"];
            Assert.Equal(written.SqlUser, (string)api["dbUsername"]);
            Assert.Equal(written.KeyVaultIv, Secret(api, "AppSettings--KeyManagement--IV"));

            // The Mfa file is read first, then the Api file: the key comes from the Api file.
            File.WriteAllText(Path.Combine(_config, "params", "kv-secrets-mfa-params.json"), mfa.Root.ToString().Replace(written.KeyVaultKey, new string('0', 64)));
            var loaded = Settings();
            Assert.True(loaded.LoadSettingsFromJson());
            Assert.Equal((written.KeyVaultKey, written.KeyVaultIv, written.KeyVaultSalt), (loaded.KeyVaultKey, loaded.KeyVaultIv, loaded.KeyVaultSalt));
            Assert.Equal((written.SqlServerEndpoint, written.SqlUserPassword), (loaded.SqlServerEndpoint, loaded.SqlUserPassword));
            // Both checks pass on values that were only loaded back from the files.
            Assert.True(loaded.IsKeyVaultInitialized() && loaded.IsSqlAdministratorInitialized());

            // Three bad values are set at once. The error list shows each check adding its
            // message, in the order the checks run.
            loaded.KeyVaultIv = "abc";
            loaded.SqlDatabaseName = "";
            loaded.SqlAdministratorPassword = "<SQL_ADMIN_SECRET_GOES_HERE>";
            Assert.False(loaded.IsKeyVaultInitialized());
            Assert.False(loaded.IsSqlAdministratorInitialized());
            Assert.Equal(new[]
            {
                "SqlServer database is blank.",
                "Key vault IV is blank or Key vault IV  is not 32 bytes hex",
                "Sql Administrator configuration is not completed or password is too short. Password is < 30 characters."
            }, loaded.ErrorMessageList);
        }

        [Fact]
        public void LoadingFailsWithTheFileThatCouldNotBeRead()
        {
            // Removing one of the files that are read makes the whole load fail.
            File.Delete(Path.Combine(_config, "params", "kv-secrets-api-params.json"));
            var settings = Settings();
            Assert.False(settings.LoadSettingsFromJson());
            // The error message names the file that could not be read.
            Assert.StartsWith("Could not process file " + Path.Combine(_config, "params", "kv-secrets-api-params.json"), settings.ErrorMessage);
        }

        [Fact]
        public void AdminWhitelistKeepsValidValuesAndDropsAMissingSecondAdmin()
        {
            var settings = Settings();
            settings.AzureAdminDisplayName1 = "Ada";
            // An invalid GUID is blanked while the name and IP of the same admin are kept.
            settings.AzureAdminEntraIDGuid1 = "not-a-guid";
            settings.AzureAdminClientIP1 = "10.1.2.3";
            settings.AzureAdminDisplayName2 = "Bo";
            settings.AzureAdminEntraIDGuid2 = "0f8fad5b-d9cb-469f-a165-70867728950e";
            // An octet above 255 makes the IP invalid, so it is blanked while the GUID is kept.
            settings.AzureAdminClientIP2 = "10.1.2.300";
            Assert.True(settings.SetAzureAdminWhitelistValues());
            JToken admins = Read("bicep", "params", "prod", "mfa-admin-data.jsonc")["parameters"]["admin_data"]["value"];
            Assert.Equal(("Ada", "", "10.1.2.3"), ((string)admins["admin_user_list"]["admin1"]["displayName"], (string)admins["admin_user_list"]["admin1"]["adId"], (string)admins["admin_user_list"]["admin1"]["ipAddress"]));
            Assert.Equal(("Bo", "0f8fad5b-d9cb-469f-a165-70867728950e", ""), ((string)admins["admin_user_list"]["admin2"]["displayName"], (string)admins["admin_user_list"]["admin2"]["adId"], (string)admins["admin_user_list"]["admin2"]["ipAddress"]));

            // An empty display name drops the second admin altogether.
            settings.AzureAdminDisplayName2 = "";
            settings.SetAzureAdminWhitelistValues();
            // Even after running twice, the file must hold one entry per list and no copies.
            Assert.True(settings.SetAzureAdminWhitelistValues());
            admins = Read("bicep", "params", "prod", "mfa-admin-data.jsonc")["parameters"]["admin_data"]["value"];
            Assert.Null(admins["admin_user_list"]["admin2"]);
            // Each role list keeps only admin1 once admin2 is dropped.
            foreach (string list in new[] { "app_admin_list", "app_scm_admin_list", "kv_admin_list", "sql_admin_list" })
                Assert.Equal(new[] { "admin1" }, admins[list].Values<string>());
        }

        [Fact]
        public void ScriptsGetTheirPlaceholdersReplacedAndAMissingOneIsReported()
        {
            string[] scripts =
            {
                "mfa-run-prod-config.sh", "mfa-delete-sylelioid-resources.sh", "scripts/app-service/app-deploy-config.sh",
                "scripts/app-service/app-settings.sh", "scripts/app-service/app-settings-dump.sh", "scripts/app-service/app-slot-swap.sh",
                "key-vault/kv-cert-load-config.sh", "key-vault/kv-secrets-load-mfa-config.sh", "key-vault/kv-secrets-load-api-config.sh"
            };
            // The template holds one of each placeholder that the settings replace.
            const string template = "sub=<AZURE_SUBSCRIPTION_SECRET_GOES_HERE> region=<COMMON_REGION> org=<YOUR_ORGANIZATION_NAME_SHORT> " +
                "tmp=<PRODUCT_DEPLOY_TEMP_FOLDER> pfx=<YOUR_PRIVATE_CERT> cert=<YOUR_PRIVATE_CERT_NAME> build=<INFASTRUCTURE_BUILD_TYPE> " +
                "kv=<YOUR_KV_NAME> rg=<RESOURCE_GROUP_NAME>";
            // The first script is not created, so its update must fail while the others are still
            // written.
            foreach (string script in scripts.Skip(1))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_dist, script)));
                File.WriteAllText(Path.Combine(_dist, script), template);
            }
            var settings = Settings();
            settings.Subscription = "sub-1";
            // Sets up the key vault values that the script update reads.
            settings.SetKeyVaultValues();

            // One missing script makes the whole update return false.
            Assert.False(settings.UpdateScriptFiles());
            Assert.Contains("Error updating " + Path.Combine(_dist, "mfa-run-prod-config.sh"), settings.ErrorMessage);
            // The temp folder is the system temp path, and the vault and group names come from Org
            // abc, Env prod and region usgv.
            string expected = $"sub=sub-1 region=usgovvirginia org=abc tmp={Path.GetTempPath()} pfx=cert.pfx cert=cert-abc build=full " +
                "kv=kv-api-abc-prod-usgv.vault.usgovcloudapi.net rg=rg-abc-prod-usgv";
            // Every script that exists is fully updated even though an earlier one failed.
            foreach (string script in scripts.Skip(1))
                Assert.Equal(expected, File.ReadAllText(Path.Combine(_dist, script)));
        }

        [Fact]
        public void LocationsAndResourceNamesComeFromTheFilesAndTheEndpoint()
        {
            var settings = Settings();
            // Fills the location map from the copied data files, which hold two regions.
            settings.GetLocationMap();
            Assert.Equal(("usgv", "USGov Virginia"), (settings.AzureDataCenterLocations["usgovvirginia"].ShortName, settings.AzureDataCenterLocations["usgovvirginia"].DisplayName));
            Assert.Equal(2, settings.AzureDataCenterLocations.Count);

            // Org, environment and region are read from the dash-separated parts of the endpoint:
            // xyz, dev, usaz.
            settings.SqlServerEndpoint = "sql-xyz-dev-usaz.privatelink.database.usgovcloudapi.net";
            Assert.Equal("https://kv-mfa-xyz-dev-usaz.vault.usgovcloudapi.net", settings.GetAzureKeyVaultResourceName(KeyVaultType.Mfa));
            Assert.Equal("kv-api-xyz-dev-usaz.vault.usgovcloudapi.net", settings.GetAzureKeyVaultResourceName(KeyVaultType.Api));
            Assert.Equal("rg-xyz-dev-usaz", settings.GetAzureCommonResourceGroupName());
            Assert.Equal("cert-xyz", settings.GetAzureCertName());

            // An endpoint without those parts gives a group name that is not built from the Org
            // and Env set in Settings().
            settings.SqlServerEndpoint = "sql-xyz.database";
            Assert.Equal("rg-org-prod-gvaus", settings.GetAzureCommonResourceGroupName());
        }

        [Fact]
        public void TheWizardTakesAnAzureInstallFromTheTwoFolders()
        {
            var prepared = Settings();
            // The SQL and key vault values are written to the files before the wizard opens them.
            prepared.SetSqlAdminValues();
            prepared.SetKeyVaultValues();

            using var main = new FrmMain(new[] { _config, _dist });
            main.Show();
            Application.DoEvents();
            // Ui.Find locates the control by name inside the form.
            var user = Ui.Find<TextBox>(main, "textBoxAdminDatabaseUser");
            Assert.StartsWith("mfa-admin_", user.Text);
            // A generated login is shown and cannot be edited.
            Assert.False(user.Enabled);
            // The combo shows the public database address, without the privatelink part of the
            // stored endpoint.
            Assert.Equal("sql-abc-prod-usgv.database.usgovcloudapi.net", Ui.Find<ComboBox>(main, "comboBoxSqlServer").Text);
            Assert.Equal(prepared.SqlDatabaseName, Ui.Find<TextBox>(main, "textBoxNewDatabaseName").Text);

            File.Delete(Path.Combine(_config, "params", "mfa-prod-sql-admin-password.json"));
            // The answer is armed before the form is built, because the constructor raises the
            // message box.
            Func<string> error = Ui.AnswerMessageBox("OK");
            using var plain = new FrmMain(new[] { _config, _dist });
            Assert.Contains("Could not process " + Path.Combine(_config, "params", "mfa-prod-sql-admin-password.json"), error());
            plain.Show();
            Application.DoEvents();
            // With the password file gone, the wizard falls back to a local SQL Express instance.
            Assert.Equal(@"(local)\SQLEXPRESS", Ui.Find<ComboBox>(plain, "comboBoxSqlServer").Text);
        }
    }
}
