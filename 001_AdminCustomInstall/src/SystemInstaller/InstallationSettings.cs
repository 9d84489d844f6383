namespace AdminCustomInstall.SystemInstaller
{
    /// <summary>
    /// What the wizard pages fill in through their GetSettings when the user clicks Finish.
    /// </summary>
    public class InstallationSettings
    {
        public string DatabaseServer { get; set; }
        public string AdminDatabaseUsername { get; set; }
        public string AdminDatabasePassword { get; set; }
        public int AdminDatabaseAuthType { get; set; }
        public string NewDatabaseName { get; set; }
        public string NewDatabaseUsername { get; set; }
        public int NewDatabaseAuthType { get; set; }

        /// <summary>
        /// FrmMain sets this true exactly when it also passes the infrastructure-as-code settings
        /// below, which are null otherwise.
        /// </summary>
        public bool IsThisAzurePCOInstall { get; set; }
        public AzureInfrastructureAsCodeSettings AzureInfrastructureAsCodeConfigSettings { get; set; }

        public bool UseKeyVault { get; set; }
        public string MfaKeyVaultUri { get; set; }
        public string ApiKeyVaultUri { get; set; }
    }
}
