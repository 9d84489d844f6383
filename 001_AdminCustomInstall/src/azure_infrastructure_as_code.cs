/*
 * Declares a four-value key vault kind enum and a class pairing a data center location's short
 * name with its display name.
 */
using System.Security.Cryptography;

namespace AdminCustomInstall
{
    public partial class AzureInfrastructureAsCodeSettings
    {
        public enum KeyVaultType
        {
            Mfa,
            Api,
            ServicePass,
            Saml2
        }
    }

    public class AzureDataCenterLocation
    {
        public string ShortName;
        public string DisplayName;
        /// <summary>
        /// Stores both arguments unchecked, so null values pass through.
        /// </summary>
        public AzureDataCenterLocation(string shortName, string displayname)
        {
            ShortName = shortName;
            DisplayName = displayname;
        }
    }
}
