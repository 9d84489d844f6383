/*
 * Reads a key vault parameter JSON file chosen by the vault type and copies its database
 * connection fields into the SQL properties. It also takes the salt, IV and key from the file's
 * secret list, which uses different secret names for the Mfa and Api types. Any exception is
 * caught, added to ErrorMessageList and reported as a false result, so callers test the return
 * value instead of catching.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Windows.Forms;
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminCustomInstall
{
	/// <summary>
	/// AzureInfrastructureAsCodeSettings captures the settings for an Azure deployment.
	/// </summary>
    public partial class AzureInfrastructureAsCodeSettings
	{
        public bool GetKeyVaultValues(KeyVaultType kvType)
        {
            // Declared before the try so the catch can name the file; it stays empty if the path
            // lookup itself throws.
            var keyVaultJsonPath = string.Empty;
            try
            {
                // Every type other than Mfa, including ServicePass and Saml2, reads the Api path.
                keyVaultJsonPath = kvType == KeyVaultType.Mfa ? GetKeyVaultMfaJsonPath() : GetKeyVaultApiJsonPath();
                var jsonContent = File.ReadAllText(keyVaultJsonPath);
                // The non-generic overload returns JSON token objects, so the dotted access below
                // is resolved at runtime; a missing intermediate object makes the next access
                // throw, which the catch reports.
                dynamic data = JsonConvert.DeserializeObject(jsonContent);

                SqlServerEndpoint = data.parameters.kvSecrets.value.dbServer;
                SqlDatabaseName = data.parameters.kvSecrets.value.dbName;
                SqlUser = data.parameters.kvSecrets.value.dbUsername;
                SqlUserPassword = data.parameters.kvSecrets.value.dbPassword;

                // A missing list only fails once the Mfa or Api loop tries to enumerate it.
                var secretList = (JArray)data.parameters.kvSecrets.value.secretList;

                switch (kvType)
                {
                    case KeyVaultType.Mfa:
                        foreach (var item in secretList)
                        {
                            // Entries without a name are skipped, and names not listed below
                            // change nothing; when a name repeats, the last entry with a value
                            // wins.
                            if (item["secretName"] == null) continue;
                            switch (item["secretName"].ToString())
                            {
                                case "kv-System-Salt":
                                    // continue moves on to the next list entry, so an entry
                                    // without a value keeps whatever was set earlier.
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultSalt = item["secretValue"].ToString();
                                    break;
                                case "kv-System-IV":
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultIv = item["secretValue"].ToString();
                                    break;
                                case "kv-System-Key":
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultKey = item["secretValue"].ToString();
                                    break;
                            }
                        }
                        break;
                    case KeyVaultType.Api:
                        foreach (var item in secretList)
                        {
                            if (item["secretName"] == null) continue;
                            switch (item["secretName"].ToString())
                            {
                                // These Api names fill the same three properties as the Mfa names
                                // above.
                                case "AppSettings--KeyManagement--Salt":
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultSalt = item["secretValue"].ToString();
                                    break;
                                case "AppSettings--KeyManagement--IV":
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultIv = item["secretValue"].ToString();
                                    break;
                                case "AppSettings--KeyManagement--SyleLioLocal--Key":
                                    if (item["secretValue"] == null) continue;
                                    KeyVaultKey = item["secretValue"].ToString();
                                    break;
                            }
                        }
                        break;
                    // These types set only the SQL fields and still return true.
                    case KeyVaultType.ServicePass:
                        break;
                    case KeyVaultType.Saml2:
                        break;
                    default:
                        // Reached only for values outside the four handled cases; the catch turns
                        // it into a false result.
                        throw new ArgumentOutOfRangeException(nameof(kvType), kvType, null);
                }
            }
            catch (Exception ex)
            {
                ErrorMessageList.Add("Could not process file " + keyVaultJsonPath + ". Error=" + ex.Message);
                return false;
            }

            return true;
        }
    }
}
