/*
 * Loads a Key Vault parameters JSON file and writes the SQL connection settings into its kvSecrets
 * value. It then fills matching entries of its secretList with the salt, IV, key and connection
 * values held by the settings class, and saves the file back in place. The key vault type picks
 * both the file and the set of secret names that get filled: Mfa uses the MFA file and fills seven
 * names, Api uses the API file and fills three, and ServicePass and Saml2 get only the top-level
 * database fields.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {
        /// <summary>
        /// Returns true whenever it finishes; failures from file IO, JSON parsing or the enum check
        /// surface as exceptions rather than as false.
        /// </summary>
        private bool SetKeyVaultValues(KeyVaultType kvType)
        {
            // Every type other than Mfa, including ServicePass and Saml2, resolves to the API
            // file, so those two types also rewrite it with the database fields.
            string path = kvType == KeyVaultType.Mfa ? GetKeyVaultMfaJsonPath() : GetKeyVaultApiJsonPath();

            // Parsing to dynamic lets the nested parameters path be walked without a typed model;
            // a level missing along that path only shows up as a runtime error when it is
            // dereferenced.
            dynamic json = JsonConvert.DeserializeObject(File.ReadAllText(path));
            // The database values are stored as they are; the serializer escapes a quote or
            // backslash, so the file reads back the same text.
            json.parameters.kvSecrets.value.dbServer = SqlServerEndpoint;
            json.parameters.kvSecrets.value.dbName = SqlDatabaseName;
            json.parameters.kvSecrets.value.dbUsername = SqlUser;
            json.parameters.kvSecrets.value.dbPassword = SqlUserPassword;

            // The array is the same object held inside json, so setting token values below edits
            // the document that is serialized at the end, with nothing to copy back.
            JArray arrayList = json.parameters.kvSecrets.value.secretList;
            switch (kvType)
            {
                case KeyVaultType.Mfa:
                    foreach (JToken token in arrayList)
                    {
                        // Names are matched case-sensitively; unlisted names and entries without a
                        // secretName are skipped, and several entries with the same name each
                        // receive the value.
                        if (token["secretName"] != null)
                        {
                            switch (token["secretName"].ToString())
                            {
                                case "kv-System-Salt":
                                    // Only an entry that already has a secretValue property is
                                    // filled, so the file's own list decides which secrets get
                                    // written; a property holding JSON null still counts as
                                    // present and is replaced.
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultSalt;
                                    }

                                    break;
                                case "kv-System-IV":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultIv;
                                    }

                                    break;
                                case "kv-System-Key":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultKey;
                                    }

                                    break;
                                case "kv-Connection-Server":
                                    if (token["secretValue"] != null)
                                    {
                                        // This copies the dbServer value set above, so the
                                        // secret list gets the same text as the top-level field.
                                        // The same holds for the three entries after it.
                                        token["secretValue"] = json.parameters.kvSecrets.value.dbServer;
                                    }

                                    break;
                                case "kv-Connection-Database":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = json.parameters.kvSecrets.value.dbName;
                                    }

                                    break;
                                case "kv-Connection-Username":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = json.parameters.kvSecrets.value.dbUsername;
                                    }

                                    break;
                                case "kv-Connection-Password":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = json.parameters.kvSecrets.value.dbPassword;
                                    }

                                    break;
                            }
                        }
                    }

                    break;
                case KeyVaultType.Api:
                    // The same matching rules apply as in the MFA branch, but this branch fills no
                    // connection secrets, so the API list gets only the salt, IV and key.
                    foreach (JToken token in arrayList)
                    {
                        if (token["secretName"] != null)
                        {
                            switch (token["secretName"].ToString())
                            {
                                case "AppSettings--KeyManagement--Salt":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultSalt;
                                    }

                                    break;
                                case "AppSettings--KeyManagement--IV":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultIv;
                                    }

                                    break;
                                case "AppSettings--KeyManagement--SyleLioLocal--Key":
                                    if (token["secretValue"] != null)
                                    {
                                        token["secretValue"] = KeyVaultKey;
                                    }

                                    break;
                            }
                        }
                    }

                    break;
                // These types leave the secret list untouched, yet the file is still rewritten
                // below with the new database fields.
                case KeyVaultType.ServicePass:
                case KeyVaultType.Saml2:
                    break;
                // The throw comes before the write, so an unknown value leaves the file on disk
                // unchanged even though the in-memory fields were already set.
                default:
                    throw new ArgumentOutOfRangeException(nameof(kvType), kvType, null);
            }

            // Overwrites the source file in place; indented formatting can change its whitespace
            // and layout even where no value changed.
            File.WriteAllText(path, JsonConvert.SerializeObject(json, Formatting.Indented));
            return true;
        }
    }
}
