/*
 * Reads the admin-data JSON from the path given by GetMfaAdminDataJsonPath, edits it in memory and
 * writes it back to the same file, indented. The first and second administrators' display name,
 * directory ID and client IP come from this class's properties. A non-empty second name updates
 * admin2. An empty one deletes admin2 and hands index 1 of four role lists to
 * RemovestringArrayItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {
        /// <summary>
        /// Returns true whenever it reaches the end; a missing file or malformed JSON throws from
        /// the read or the parse instead.
        /// </summary>
        public bool SetAzureAdminWhitelistValues()
        {
            string adminDataPath = GetMfaAdminDataJsonPath();

            string json = File.ReadAllText(adminDataPath);
            // Without a target type, the parse yields a JObject tree, so assignments change it in
            // place and the same tree is saved.
            dynamic data = JsonConvert.DeserializeObject(json);

            // An empty first name skips admin1 entirely; unlike admin2, it is never removed.
            if (!String.IsNullOrEmpty(AzureAdminDisplayName1))
            {
                if (data.parameters.admin_data.value.admin_user_list != null)
                {
                    // Each field is written only when its key already exists, so no new keys are
                    // ever added.
                    if (data.parameters.admin_data.value.admin_user_list.admin1.displayName != null)
                        data.parameters.admin_data.value.admin_user_list.admin1.displayName = AzureAdminDisplayName1;

                    // A value that fails validation is stored as an empty string, e.g. "abc"
                    // becomes "", rather than kept.
                    if (data.parameters.admin_data.value.admin_user_list.admin1.adId != null)
                        data.parameters.admin_data.value.admin_user_list.admin1.adId = Util.IsValidGuid(AzureAdminEntraIDGuid1) ? AzureAdminEntraIDGuid1 : "";

                    if (data.parameters.admin_data.value.admin_user_list.admin1.ipAddress != null)
                        data.parameters.admin_data.value.admin_user_list.admin1.ipAddress = Util.IsValidIPv4(AzureAdminClientIP1) ? AzureAdminClientIP1 : "";
                }
            }

            if (!String.IsNullOrEmpty(AzureAdminDisplayName2))
            {
                if (data.parameters.admin_data.value.admin_user_list.admin2 != null)
                {
                    if (data.parameters.admin_data.value.admin_user_list.admin2.displayName != null)
                        data.parameters.admin_data.value.admin_user_list.admin2.displayName = AzureAdminDisplayName2;

                    if (data.parameters.admin_data.value.admin_user_list.admin2.adId != null)
                        data.parameters.admin_data.value.admin_user_list.admin2.adId = Util.IsValidGuid(AzureAdminEntraIDGuid2) ? AzureAdminEntraIDGuid2 : "";

                    if (data.parameters.admin_data.value.admin_user_list.admin2.ipAddress != null)
                        data.parameters.admin_data.value.admin_user_list.admin2.ipAddress = Util.IsValidIPv4(AzureAdminClientIP2) ? AzureAdminClientIP2 : "";
                }
            }
            else
            {
                // The deserialized object is a JObject, so the cast lets the admin2 key be removed
                // by name; an empty second name is what triggers this removal. The lists below
                // lose their entry only when admin2 was still there, so a second run removes
                // nothing more.
                JObject json_admin_user_list = (JObject)data.parameters.admin_data.value.admin_user_list;
                if (json_admin_user_list.Remove("admin2"))
                {
                    // Remove the second administrator from Web App
                    JArray jArray = data.parameters.admin_data.value.app_admin_list;
                    // The same helper gets index 1, the second slot, for each of the four role
                    // lists.
                    RemovestringArrayItem(data.parameters.admin_data.value.app_admin_list, 1);

                    RemovestringArrayItem(data.parameters.admin_data.value.app_scm_admin_list, 1);

                    RemovestringArrayItem(data.parameters.admin_data.value.kv_admin_list, 1);

                    RemovestringArrayItem(data.parameters.admin_data.value.sql_admin_list, 1);
                }
            }

            // Overwrites the file that was read.
            File.WriteAllText(adminDataPath, JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));

            return true;
        }
    }
}
