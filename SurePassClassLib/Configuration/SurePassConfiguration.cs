using System.Configuration;

namespace SurePassClassLib.Configuration
{
    public class SurePassConfiguration
    {
        /// <summary>
        /// The running program's appSettings value, or null when the key is absent.
        /// </summary>
        public static string GetAppSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
