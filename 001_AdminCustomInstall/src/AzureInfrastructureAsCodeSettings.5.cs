using Newtonsoft.Json;
using System;
using System.IO;
using System.Web;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {
        // set values for SQL admin of sql server
        public bool SetSqlAdminValues()
        {
            // Both credentials are generated on every call, whether or not either file needs them;
            // any unused value is discarded.
            string sql_username = HttpUtility.JavaScriptStringEncode("mfa-admin_" + SurePassClassLib.Util.GenerateStrongPassword(IdentifierExtraLength, false));
            // A null result from the generator becomes an empty string, so the encoder always gets
            // a string.
            string sql_password = HttpUtility.JavaScriptStringEncode(SurePassClassLib.Util.GenerateStrongPassword(PasswordLength, true) ?? "");

            // get the MfaCommonRegionData json document 
            string jsonPath = GetMfaCommonRegionDataJsonPath();
            // The region document is parsed as dynamic, so a missing property path fails only at
            // run time when it is read.
            dynamic jsonData = JsonConvert.DeserializeObject(File.ReadAllText(jsonPath));

            // initialize sql credentials if the document parameters value is null or empty
            string paramValue = jsonData.parameters.common_region_data.value.sql.sql_administrator_login;
            if (string.IsNullOrEmpty(paramValue))
            {
                jsonData.parameters.common_region_data.value.sql.sql_administrator_login = sql_username;
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(jsonData, Formatting.Indented)); // save updated document for subsequent reads
            }

            // The region name is checked against the in-memory document, which already holds any
            // login written above.
            paramValue = jsonData.parameters.common_region_data.value.common_region_name;
            if (string.IsNullOrEmpty(paramValue))
            {
                jsonData.parameters.common_region_data.value.common_region_name = CommonRegion;
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(jsonData, Formatting.Indented)); // save updated document for subsequent reads			
            }


            // get the SqlAdminPassword json document 
            jsonPath = GetSqlAdminPasswordJsonPath();
            jsonData = JsonConvert.DeserializeObject(File.ReadAllText(jsonPath));

            // initialize sql credentials if the document parameters value is null or empty, or contains the default no password value
            paramValue = jsonData.parameters.sql_administrator_password.value;
            // Any stored password shorter than PasswordLength is replaced, even a real one.
            if (string.IsNullOrEmpty(paramValue) || paramValue.Equals(SqlAdminNoPassword) || paramValue.Length < PasswordLength)
            {
                jsonData.parameters.sql_administrator_password.value = sql_password;
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(jsonData, Formatting.Indented)); // save updated document for subsequent reads			
            }

            // Every path that completes returns true; read, parse or write failures surface as
            // exceptions.
            return true;
        }
    }
}
