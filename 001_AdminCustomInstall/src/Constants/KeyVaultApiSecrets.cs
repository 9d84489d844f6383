/*
 * Holds secret-name strings whose double-dash segments mirror a nested settings path: connection
 * strings, key-management values and license values. The fields are static and assignable, so code
 * in the assembly can read or replace them.
 */
namespace AdminCustomInstall.Constants
{
    internal class KeyVaultApiSecrets
    {

        public static string KvMfaDbContextName = "ConnectionStrings--MFA";
        public static string KvFidoMdsDbContext = "ConnectionStrings--FIDOMDS";
        public static string KvSystemKeyType = "AppSettings--KeyManagement--KeyType";
        public static string KvSystemKey = "AppSettings--KeyManagement--SurePassLocal--Key";
        public static string KvSystemIv = "AppSettings--KeyManagement--IV";
        public static string KvSystemSalt = "AppSettings--KeyManagement--Salt";
        /// <summary>
        /// The two license names share one settings section.
        /// </summary>
        public static string KvMfaServerLicenseLicenseCode = "AppSettings--MfaServerLicense--LicenseCode";
        public static string KvMfaServerLicenseValidationKey = "AppSettings--MfaServerLicense--ValidationKey";
    }
}
