/*
 * Holds kv-prefixed secret names for the database connection, key material, reCAPTCHA keys and
 * default SMS account. The fields are static and assignable. The first two members share their
 * names with KeyVaultApiSecrets but hold different strings.
 */
namespace AdminCustomInstall.Constants
{
    internal class KeyVaultMfaSecrets
    {
        public static string KvMfaDbContextName = "kv-MfaDbContext";
        public static string KvFidoMdsDbContext = "kv-FidoMdsDbContext";
        /// <summary>
        /// The connection is described by separate names for database, server, username, password,
        /// DSN, authentication method and options, next to the whole-context names above.
        /// </summary>
        public static string KvConnectionDatabase = "kv-Connection-Database";
        public static string KvConnectionServer = "kv-Connection-Server";
        public static string KvConnectionUsername = "kv-Connection-Username";
        public static string KvConnectionPassword = "kv-Connection-Password";
        public static string KvConnectionDsn = "kv-Connection-DSN";
        public static string KvConnectionAuthenticationMethod = "kv-Connection-AuthenticationMethod";
        public static string KvConnectionOptions = "kv-Connection-Options";
        /// <summary>
        /// The key type, key, IV and salt names all share the kv-System- prefix.
        /// </summary>
        public static string KvSystemKeyType = "kv-System-KeyType";
        public static string KvSystemKey = "kv-System-Key";
        public static string KvSystemIv = "kv-System-IV";
        public static string KvSystemSalt = "kv-System-Salt";
        public static string KvRecaptchaPublicKey = "kv-recaptchaPublicKey";
        public static string KvRecaptchaPrivateKey = "kv-recaptchaPrivateKey";
        /// <summary>
        /// The provider, account id, token and extra values together describe the default SMS
        /// account.
        /// </summary>
        public static string KvSystemDefaultSmsProvider = "kv-System-DefaultSMSProvider";
        public static string KvSystemDefaultSmsAccountId = "kv-System-DefaultSMSAccountId";
        public static string KvSystemDefaultSmsAccountToken = "kv-System-DefaultSMSAccountToken";
        public static string KvSystemDefaultSmsAccountExtra = "kv-System-DefaultSMSAccountExtra";
    }
}
