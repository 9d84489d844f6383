/*
 * Opens the web.config or app.config in a given directory as a mapped configuration and reads a
 * few values from it. All of this work happens in the constructor. The values read are held only
 * in locals, so only the path, directory and file type remain on the instance.
 */
using System.Configuration;
using Newtonsoft.Json;
using SurePassClassLib.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace AdminCustomInstall.dotNetConfigurationParser
{
    public class ConfigurationFileParser
    {
        private string _configPath;
        private string _configDirPath;
        private ConfigFileType _configFileType;

        public enum ConfigFileType
        {
            Web = 0,
            App = 1,
        }


        public ConfigurationFileParser(string configDirPath, ConfigFileType configFileType = ConfigFileType.Web)
        {
            _configDirPath = configDirPath;
            _configFileType = configFileType;

            // For example, a directory of C:\site with Web gives C:\site\web.config, and with App
            // gives C:\site\app.config.
            _configPath = Path.Combine(_configDirPath, configFileType == ConfigFileType.Web ? "web.config" : "app.config");

            ExeConfigurationFileMap map = new ExeConfigurationFileMap
            {
                ExeConfigFilename = _configPath
            };

            Configuration config =
                ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            var db = SurePassConfiguration.GetAppSetting("Connection.ConnectionType");

            // The section indexer returns null when the file declares no appSecrets section.
            var appSecrets = config.Sections["appSecrets"];
            // Settings[...] returns null when the key or the file is absent, and the address is
            // then null.
            var url = config.AppSettings.Settings["Authorization.ServerURL"]?.Value;

        }
    }
}
