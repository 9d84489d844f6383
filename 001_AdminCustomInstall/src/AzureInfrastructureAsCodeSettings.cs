/*
 * Collects the settings for an Azure infrastructure-as-code deployment. It reads the SQL
 * administrator login and password from JSON parameter files under the configuration root, checks
 * that the SQL and key vault values are complete, generates fresh key vault and SQL values, and
 * rewrites shell scripts under the distribution root by replacing placeholder text in place.
 * Resource group, key vault and certificate names are all derived by splitting SqlServerEndpoint,
 * so that endpoint must be set, for example by SetKeyVaultValues, before UpdateScriptFiles runs;
 * otherwise the default name parts are used. Progress lines and errors share ErrorMessageList,
 * which the loading and checking methods append to without clearing.
 */
using Newtonsoft.Json;
using SurePassClassLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {
        /// <summary>
        /// Root for the editable parameter files (bicep/params/&lt;Env&gt; and params); the
        /// distribution root below holds the shell scripts and the location map.
        /// </summary>
        private readonly string _azureConfigRootPath;
        private readonly string _azureDistributionRootPath;
        
        /// <summary>
        /// Recomputed on every read, so changing Env changes the folder this path points into.
        /// </summary>
        public string MfaAdminDataJsonPath
        {
            get { return GetMfaAdminDataJsonPath(); }
        }

        public string KeyVaultApiJsonPath
        {
            get { return GetKeyVaultApiJsonPath(); }
        }

        public string KeyVaultMfaJsonPath
        {
            get { return GetKeyVaultMfaJsonPath(); }
        }

        public string GetSqlAdminPasswordJPath
        {
            get { return GetSqlAdminPasswordJsonPath(); }
        }
        public string Org { get; set; } = string.Empty;
        /// <summary>
        /// Used as a folder name under bicep/params, so the default reads from bicep/params/prod.
        /// </summary>
        public string Env { get; set; } = "prod";
        public string CommonRegion { get; set; } = string.Empty;

        /// <summary>
        /// Written into scripts in place of the build-type placeholder by UpdateScriptFile.
        /// </summary>
        public string InfrastructureBuildType { get; set; } = "full";

        public string CommonRegionShort { get; set; } = string.Empty;
        public string Subscription { get; set; } = string.Empty;
        public string AzureAdminDisplayName1 { get; set; } = string.Empty;
        public string AzureAdminEntraIDGuid1 { get; set; } = string.Empty;
        
        public string AzureAdminClientIP1 { get; set; } = string.Empty;
        
        public string AzureAdminDisplayName2 { get; set; } = string.Empty;
        
         public string AzureAdminEntraIDGuid2 { get; set; } = string.Empty;
        
        public string AzureAdminClientIP2 { get; set; } = string.Empty;

        /// <summary>
        /// Set only by GetCommonRegionDataValues from the common-region JSON file.
        /// </summary>
        public string SqlAdministrator { get; private set; } = string.Empty;

        /// <summary>
        /// Marker text; IsSqlAdministratorInitialized treats a password equal to it as not yet
        /// configured.
        /// </summary>
        internal readonly string SqlAdminNoPassword = "<SQL_ADMIN_SECRET_GOES_HERE>";
        internal readonly string SubscriptionPlaceHolder = "<AZURE_SUBSCRIPTION_SECRET_GOES_HERE>";
        internal readonly string KvSubscriptionPlaceHolder = "<AZURE_SUBSCRIPTION_SECRET_GOES_HERE>";
        internal readonly string InfrastructureBuildTypePlaceHolder = "<INFASTRUCTURE_BUILD_TYPE>";
        internal readonly string KvName = "<YOUR_KV_NAME>";
        internal readonly string TempFolder = "<PRODUCT_DEPLOY_TEMP_FOLDER>";
        internal readonly string CommonResourceGroupName = "<RESOURCE_GROUP_NAME>";

        internal readonly string RegionPlaceHolder = "<COMMON_REGION>";
        internal readonly string OrgPlaceHolder = "<YOUR_ORGANIZATION_NAME_SHORT>";
        internal readonly string ProductInstallationFolder = "<PRODUCT_INSTALLATION_FOLDER>";
        internal readonly string PrivateCertPfx = "<YOUR_PRIVATE_CERT>";
        internal readonly string PrivateCertName = "<YOUR_PRIVATE_CERT_NAME>";
        /// <summary>
        /// Serves as both the minimum length the checks accept and the length SetKeyVaultValues
        /// asks for when it generates the SQL user password.
        /// </summary>
        internal readonly int PasswordLength = 30;
        /// <summary>
        /// Length of the random suffix appended to the generated database and login names.
        /// </summary>
        internal readonly int IdentifierExtraLength = 15;
        /// <summary>
        /// Holds progress lines as well as errors; callers read it through ErrorMessage after a
        /// false result.
        /// </summary>
        public    List<string> ErrorMessageList { get; private set; } = new List<string>();

        public string SqlAdministratorPassword { get; set; } = string.Empty;

        public string SqlUser { get; set; } = string.Empty;

        public string SqlUserPassword { get; set; } = string.Empty;

        public string SqlServerEndpoint { get; set; } = string.Empty;

        public string SqlDatabaseName { get; set; } = string.Empty;

        public string KeyVaultKey { get; set; } = string.Empty;

        public string KeyVaultIv { get; set; } = string.Empty;

        public string KeyVaultSalt { get; set; } = string.Empty;

        public AzureInfrastructureAsCodeSettings(string azureConfigRootPath, string azureDistributionRootPath)
        {
            _azureConfigRootPath = azureConfigRootPath;
            _azureDistributionRootPath = azureDistributionRootPath;
            
        }

        /// <summary>
        /// Null until GetLocationMap has run.
        /// </summary>
        public Dictionary<string,AzureDataCenterLocation> AzureDataCenterLocations { get; set; }

        /// <summary>
        /// Joins the entries with newlines, so an empty list gives an empty string.
        /// </summary>
        public string ErrorMessage => string.Join("\n", ErrorMessageList);

        /// <summary>
        /// Returns false at the first failing step, and later steps do not run.
        /// </summary>
        public bool LoadSettingsFromJson()
        {
           
            // Reads the SQL administrator login and password first; if either file cannot be read,
            // the key vault values are not loaded.
            var loadOk= GetCommonRegionDataValues();
            
            if(loadOk==false)
            {
                return  false;
            }
                
           
            // The Api values are loaded only when the Mfa load succeeded, and the result of the
            // last step that ran is returned.
            loadOk =  GetKeyVaultValues(KeyVaultType.Mfa);
                
            if(loadOk)
            {
                loadOk = GetKeyVaultValues(KeyVaultType.Api);
            }
                
            return loadOk;
            
        }

        /// <summary>
        /// The location map is read from the distribution root, not from the configuration root.
        /// </summary>
        private string GetLocationMapJsonPath()
        {
            return Path.Combine(_azureDistributionRootPath, "bicep", "variables", "locationMap.jsonc");
        }
        
        
        /// <summary>
        /// Example: with Env "prod" this is &lt;config
        /// root&gt;/bicep/params/prod/mfa-admin-data.jsonc.
        /// </summary>
        private string GetMfaAdminDataJsonPath()
        {
            return Path.Combine(_azureConfigRootPath, "bicep", "params", Env, "mfa-admin-data.jsonc");
        }

        private string GetMfaCommonRegionDataJsonPath()
        {
            return Path.Combine(_azureConfigRootPath, "bicep", "params", Env,"mfa-common-region-data.jsonc");
        }

        /// <summary>
        /// Unlike the bicep paths, this one does not depend on Env.
        /// </summary>
        private string GetSqlAdminPasswordJsonPath()
        {
            return Path.Combine(_azureConfigRootPath, "params", "mfa-prod-sql-admin-password.json");
        }

        private string GetKeyVaultMfaJsonPath()
        {
            return Path.Combine(_azureConfigRootPath, "params", "kv-secrets-mfa-params.json");
        }

        private string GetKeyVaultApiJsonPath()
        {
            return Path.Combine(_azureConfigRootPath, "params", "kv-secrets-api-params.json");
        }
        
        /// <summary>
        /// Resolves under the distribution root's script folder.
        /// </summary>
        private string GetShellScriptPath(string scriptName)
        {
            return Path.Combine(_azureDistributionRootPath, "script", scriptName);
        }

        /// <summary>
        /// Combines directly with the distribution root; scriptName may contain subfolders.
        /// </summary>
        private string GetShellScriptDistributionPath(string scriptName)
        {
            return Path.Combine(_azureDistributionRootPath, scriptName);
        }

        public bool IsFolderPresent(string folder)
        {
            return Directory.Exists(folder);
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, so each problem adds its own
        /// message and the result is true only when all pass.
        /// </summary>
        public bool IsKeyVaultInitialized()
        {
            bool isInitialized= true;

            if (string.IsNullOrEmpty(SqlServerEndpoint))
            {
                ErrorMessageList.Add("SqlServer endpoint is blank.");
                isInitialized = false;
            }

            if (string.IsNullOrEmpty(SqlDatabaseName))
            {
                ErrorMessageList.Add("SqlServer database is blank.");
                isInitialized = false;
            }

            // Lengths are counted in characters: the key must be exactly 64, the salt 16 and the
            // IV 32.
            if (string.IsNullOrEmpty(KeyVaultKey) ||KeyVaultKey.Length!=64)
            {
                ErrorMessageList.Add("Key vault key is blank or Key vault key  is not 64 bytes hex");
                isInitialized = false;
            }

            if (string.IsNullOrEmpty(KeyVaultSalt) || KeyVaultSalt.Length != 16)
            {
                ErrorMessageList.Add("Key vault salt is blank or Key vault key  is not 16 bytes hex");
                isInitialized = false;
            }
            
            if (string.IsNullOrEmpty(KeyVaultIv)|| KeyVaultIv.Length != 32)
            {
                ErrorMessageList.Add("Key vault IV is blank or Key vault IV  is not 32 bytes hex");
                isInitialized = false;
            }

            return isInitialized;
        }
        /// <summary>
        /// Every check runs and adds its own message; messages from earlier calls stay in the list.
        /// </summary>
        public bool IsSqlAdministratorInitialized()
        {
            bool isInitialized = true;

            // The admin password fails if empty, still equal to the marker text, or shorter than
            // PasswordLength (30).
            if (string.IsNullOrEmpty(SqlAdministratorPassword)|| SqlAdministratorPassword.Equals(SqlAdminNoPassword)||(SqlAdministratorPassword.Length<PasswordLength))
            {
                ErrorMessageList.Add(string.Format("Sql Administrator configuration is not completed or password is too short. Password is < {0} characters.",PasswordLength));
                isInitialized = false;
            }

            if (string.IsNullOrEmpty(SqlAdministrator))
            {
                ErrorMessageList.Add("Sql Administrator configuration is not completed. Sql Administrator name is blank.");
                isInitialized = false;
            }

            if (string.IsNullOrEmpty(SqlUser))
            {
                ErrorMessageList.Add("Sql User configuration is not completed. Sql User name is blank.");
                isInitialized = false;
            }

            if (string.IsNullOrEmpty(SqlUserPassword) || (SqlUserPassword.Length<PasswordLength))
            {
                ErrorMessageList.Add(string.Format("Sql User configuration is not completed or password is too short. Password is < {0} characters.", PasswordLength));
                isInitialized = false;
            }
            return isInitialized;
        }

        /// <summary>
        /// Keeps going after a script fails, so one bad file does not stop the others; the result
        /// is false if any file failed.
        /// </summary>
        public bool UpdateScriptFiles()
        {
            string scriptFile = string.Empty;
            bool updateOk = true;

            try
            {
                // Clears earlier messages so the list describes only this run.
                ErrorMessageList.Clear();
                ErrorMessageList.Add("Updating shell script files...");
                scriptFile = GetShellScriptDistributionPath("mfa-run-prod-config.sh");

                // UpdateScriptFile catches its own exceptions and returns false, so this outer
                // catch sees only errors raised outside it.
                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }

                scriptFile = GetShellScriptDistributionPath("mfa-delete-sylelioid-resources.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }

                scriptFile = GetShellScriptDistributionPath(@"scripts/app-service/app-deploy-config.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }

                scriptFile = GetShellScriptDistributionPath(@"scripts/app-service/app-settings.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                scriptFile = GetShellScriptDistributionPath(@"scripts/app-service/app-settings-dump.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                scriptFile = GetShellScriptDistributionPath(@"scripts/app-service/app-slot-swap.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                scriptFile = GetShellScriptDistributionPath(@"key-vault\kv-cert-load-config.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                scriptFile = GetShellScriptDistributionPath(@"key-vault\kv-secrets-load-mfa-config.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                scriptFile = GetShellScriptDistributionPath(@"key-vault\kv-secrets-load-api-config.sh");

                if (!UpdateScriptFile(scriptFile))
                {
                    updateOk = false;
                }
                ErrorMessageList.Add("Finished updating script files...");
            }
            catch (Exception e)
            {

                // scriptFile still holds the last path assigned, which names the script being
                // handled when the exception was raised.
                ErrorMessageList.Add("Exception updating " + scriptFile + ". ERROR=" + e.Message);
                return false;
            }

            return updateOk;
        }

        /// <summary>
        /// Goes two folders up from the current directory and writes it in shell form. Example:
        /// current directory C:\work\app\bin\Debug gives C:\work\app, then /c/work/app.
        /// </summary>
        private string GetInstallationRootPath()
        {
            var fullPath = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), @"..\.."));
            ConvertWindowsPathToBasePath(fullPath);
            fullPath= fullPath.Replace(@"\", "/");
            return fullPath.Replace("C:", "/c");
        }

        /// <summary>
        /// Turns backslashes into forward slashes and replaces "C:" with "/c", e.g. C:\Temp\
        /// becomes /c/Temp/. Other drive letters are left unchanged.
        /// </summary>
        private string ConvertWindowsPathToBasePath(string path)
        {
            return path.Replace(@"\", "/").Replace("C:", "/c");
        }

        /// <summary>
        /// Overwrites the script in place, so after a successful run its placeholders are gone and
        /// running it again replaces nothing. Returns false and logs the path if reading or writing
        /// throws.
        /// </summary>
        private bool UpdateScriptFile(string scriptFilePath)
        {
            try
            {
                ErrorMessageList.Add("Updating shell script files...");
                ErrorMessageList.Add("Reading " + scriptFilePath + "...");
                string fileContents = File.ReadAllText(GetShellScriptDistributionPath(scriptFilePath));

                ErrorMessageList.Add("Modifying " + scriptFilePath);
                // Values typed by the user are passed through JavaScriptStringEncode, which
                // escapes quotes and backslashes before they are put into the script.
                fileContents = fileContents.Replace(SubscriptionPlaceHolder, HttpUtility.JavaScriptStringEncode(Subscription));
                fileContents = fileContents.Replace(RegionPlaceHolder, HttpUtility.JavaScriptStringEncode(CommonRegion));
                fileContents = fileContents.Replace(OrgPlaceHolder, HttpUtility.JavaScriptStringEncode(Org));
                fileContents = fileContents.Replace(ProductInstallationFolder, HttpUtility.JavaScriptStringEncode(GetInstallationRootPath()));

                fileContents = fileContents.Replace(TempFolder, HttpUtility.JavaScriptStringEncode(ConvertWindowsPathToBasePath(Path.GetTempPath())));
                // The certificate file name is always written as cert.pfx, and the derived names
                // below are inserted without escaping.
                fileContents = fileContents.Replace(PrivateCertPfx, "cert.pfx");
                fileContents = fileContents.Replace(PrivateCertName, GetAzureCertName());
                fileContents = fileContents.Replace(KvSubscriptionPlaceHolder, HttpUtility.JavaScriptStringEncode(Subscription));
                fileContents = fileContents.Replace(InfrastructureBuildTypePlaceHolder, HttpUtility.JavaScriptStringEncode(InfrastructureBuildType));
                fileContents = fileContents.Replace(KvName, GetAzureKeyVaultResourceNameForScript(KeyVaultType.Api));
                fileContents = fileContents.Replace(CommonResourceGroupName, GetAzureCommonResourceGroupName());
                
                ErrorMessageList.Add("Saving " + scriptFilePath + "...");
                File.WriteAllText(scriptFilePath, fileContents);
                ErrorMessageList.Add("Saving " + scriptFilePath + " OK ...");


            }
            catch (Exception e)
            {

                ErrorMessageList.Add("Error updating " + scriptFilePath + ". ERROR=" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has no error handling, so a missing or malformed file throws to the caller; on success
        /// the whole dictionary is replaced.
        /// </summary>
        public  void GetLocationMap()
        {
            string json = File.ReadAllText(GetLocationMapJsonPath());
            AzureDataCenterLocations = JsonConvert.DeserializeObject<Dictionary<string, AzureDataCenterLocation>>(json);
        }


        /// <summary>
        /// Returns true only when both files are read. If the second file fails, SqlAdministrator
        /// has already been updated but the password keeps its old value.
        /// </summary>
        public  bool GetCommonRegionDataValues()
        {
            var fileName = string.Empty;
            try
            {
                fileName =  GetMfaCommonRegionDataJsonPath(); 
                // Reads through dynamic JSON, so a missing property along the path throws at run
                // time and lands in the catch below.
                dynamic deserializedObject = JsonConvert.DeserializeObject<object>(File.ReadAllText(fileName));

                SqlAdministrator = deserializedObject.parameters.common_region_data.value.sql.sql_administrator_login;
                
                // fileName is reassigned before each read so the error message names the file that
                // failed.
                fileName = GetSqlAdminPasswordJsonPath();
                deserializedObject = JsonConvert.DeserializeObject<object>(File.ReadAllText(fileName));
                SqlAdministratorPassword = deserializedObject.parameters.sql_administrator_password.value;
                return true;

            }
            catch (Exception e)
            {
                this.ErrorMessageList.Add("Could not process " + fileName + ". Error=" + e.Message);
                
                
            }
            return false;
        }

        /// <summary>
        /// Splits on '-' and needs at least four tokens; otherwise the defaults type, org, prod and
        /// gvaus are returned. Example: sql-abc-prod-xyz.privatelink.database.usgovcloudapi.net
        /// gives type sql, org abc, env prod, region xyz and regionShort
        /// privatelink.database.usgovcloudapi.net. An org containing '-' moves every later token
        /// along.
        /// </summary>
        public (string type, string org, string env, string region, string regionShort) GetAzureResourceNameComponents(string resourceName)
        {
            var type = "type";
            var org = "org";
            var region = "gvaus";
            var env = "prod";
            
            var regionShort = string.Empty;
            var nameTokens = resourceName.Split(new[] { '-' });

            if (nameTokens.Length > 3)
            {
                type = nameTokens[0];
                org = nameTokens[1];
                env = nameTokens[2];
                var remainder = nameTokens[3];
                string[] regionTokens = remainder.Split('.');
                // A fourth token with no '.' leaves region at its default and regionShort empty.
                if (regionTokens.Length > 1)
                {
                    region = regionTokens[0];
                    regionShort = remainder.Replace(region + ".", "");
                }
            }

            return (type, org, env, region, regionShort);

        }

        public string GetAzureKeyVaultResourceName(KeyVaultType kvType)
        {
            var org = "";
            var region = "";
            var type = "";
            var regionShort = string.Empty;



            var resourceComponents = GetAzureResourceNameComponents(SqlServerEndpoint);
            org = resourceComponents.org;
            region = resourceComponents.region;
            // The local named type holds the environment part of the endpoint.
            type = resourceComponents.env;


            var keyVaultName = "kv-" + kvType.ToString().ToLower() + "-" + org + "-" + type + "-" + region + ".vault.usgovcloudapi.net";

            if (kvType == KeyVaultType.Mfa)
            {
                keyVaultName = "https://" + keyVaultName;
            }
            return keyVaultName;
        }


        /// <summary>
        /// Example: endpoint sql-abc-prod-xyz... gives rg-abc-prod-xyz.
        /// </summary>
        public string GetAzureCommonResourceGroupName()
        {
            var org = "";
            var region = "";
            var type = "";
            var regionShort = string.Empty;


            var resourceComponents = GetAzureResourceNameComponents(SqlServerEndpoint);
            org = resourceComponents.org;
            region = resourceComponents.region;
            type = resourceComponents.env;


            var resourceGroupName = "rg-" + org + "-" + type + "-" + region;

            return resourceGroupName;
        }

        /// <summary>
        /// Uses only the organization part, so sql-abc-prod-xyz... gives cert-abc.
        /// </summary>
        public string GetAzureCertName()
        {
            var type = "";
            var regionShort = string.Empty;
            var resourceComponents = GetAzureResourceNameComponents(SqlServerEndpoint);
            type = resourceComponents.org;

            var certName = "cert-" + type ;

            return certName;
        }

        public string GetAzureKeyVaultResourceNameForScript(KeyVaultType kvType)
        {
            return GetAzureKeyVaultResourceName(kvType);
        }

       /// <summary>
       /// Each call replaces all previous values with new random ones, so the key, IV, salt, names
       /// and user password change every time it runs.
       /// </summary>
       public bool SetKeyVaultValues()
        {

           

            // The requested sizes are 32, 16 and 8, while IsKeyVaultInitialized requires 64, 32
            // and 16 characters for the key, IV and salt.
            KeyVaultKey = HttpUtility.JavaScriptStringEncode(SurePassClassLib.Crypto.RandomNumbers.GenRandomValue(32));
            KeyVaultIv = HttpUtility.JavaScriptStringEncode(SurePassClassLib.Crypto.RandomNumbers.GenRandomValue(16));
            KeyVaultSalt = HttpUtility.JavaScriptStringEncode(SurePassClassLib.Crypto.RandomNumbers.GenRandomValue(8));
            // The endpoint uses CommonRegionShort, and that value comes back as the region part
            // when names are derived, e.g. Org abc, Env prod, CommonRegionShort xyz gives
            // sql-abc-prod-xyz.privatelink.database.usgovcloudapi.net.
            SqlServerEndpoint = "sql-" + Org + "-" + Env + "-" + CommonRegionShort + ".privatelink.database.usgovcloudapi.net";
            // The database and login prefixes are fixed text and do not follow Env.
            SqlDatabaseName = HttpUtility.JavaScriptStringEncode("sqldb-mfa-prod_" + SurePassClassLib.Util.GenerateStrongPassword(IdentifierExtraLength, false));
            SqlUser= HttpUtility.JavaScriptStringEncode("mfa-prod_login_" + SurePassClassLib.Util.GenerateStrongPassword(IdentifierExtraLength, false));
            // A null result becomes an empty string, which IsSqlAdministratorInitialized then
            // reports as too short.
            SqlUserPassword= HttpUtility.JavaScriptStringEncode(SurePassClassLib.Util.GenerateStrongPassword(PasswordLength, true)??"");
            // The Api settings are written only when the Mfa settings succeeded.
            var  setSettingsOk=SetKeyVaultValues(KeyVaultType.Mfa);
            if(setSettingsOk)
            {
                setSettingsOk = SetKeyVaultValues(KeyVaultType.Api);
            }
            return setSettingsOk;
        }
    }

}
