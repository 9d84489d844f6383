/*
 * Checks the key vault helper end to end. Secrets are written and read back under fresh names for
 * each pairing of two vault hosts and three credential kinds. A wrong client secret, an unknown
 * secret and an unrecognised host must then each fail with its own exception. The
 * service-principal credentials come from environment variables that are read once, when the class
 * is first used. The metadata checks swap AZURE_METADATA_URL through the nested
 * EnvironmentVariable class, which restores the old value on dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Azure;
using Azure.Identity;
using AdminCustomInstall.Azure;
using Xunit;

namespace AdminCustomInstall.Tests
{
    /// <summary>
    /// The key vault helper and the instance-metadata service against the Azure stand-in that
    /// test.sh starts.
    /// </summary>
    public class AzureTests
    {
        /// <summary>
        /// Each of these is null when its variable is not set.
        /// </summary>
        private static readonly string Tenant = System.Environment.GetEnvironmentVariable("AZURE_STANDIN_TENANT_ID");
        private static readonly string ClientId = System.Environment.GetEnvironmentVariable("AZURE_STANDIN_CLIENT_ID");
        private static readonly string ClientSecret = System.Environment.GetEnvironmentVariable("AZURE_STANDIN_CLIENT_SECRET");

        [Fact]
        public void SecretsRoundTripWithEachCredentialAndCloud()
        {
            // Each entry configures a fresh helper one way, so the loops below make 2 × 3 = 6
            // round trips.
            var credentials = new Action<AzureKeyVaultHelper>[]
            {
                helper => helper.SetManagedIdentityCredential(null),
                helper => helper.SetServicePrincipleCredential(Tenant, ClientId, ClientSecret),
                helper => helper.SetDefaultAzureCredentialCredential()
            };
            foreach (string vault in new[] { "https://installer-kv.vault.azure.net/", "https://installer-kv.vault.usgovcloudapi.net/" })
                foreach (Action<AzureKeyVaultHelper> setCredential in credentials)
                {
                    var helper = new AzureKeyVaultHelper();
                    setCredential(helper);
                    // A new GUID name for each round trip keeps a value left by another pass or
                    // run from satisfying the read.
                    string name = "Secret-" + Guid.NewGuid().ToString("N");
                    helper.SetSecrets(new Uri(vault), new Dictionary<string, string> { [name] = "value of " + name });

                    // GetSecrets takes the names as keys of this ref dictionary and writes the
                    // values it reads into them.
                    var read = new Dictionary<string, string> { [name] = "" };
                    var messages = helper.GetSecrets(new Uri(vault), ref read);

                    Assert.Equal("value of " + name, read[name]);
                    Assert.Equal($"Key Vault: {vault} Get Key={name}", messages[0]);
                }
        }

        [Fact]
        public void WrongSecretsNamesAndHostsFail()
        {
            var vault = new Uri("https://installer-kv.vault.azure.net/");
            var wrongSecret = new AzureKeyVaultHelper();
            wrongSecret.SetServicePrincipleCredential(Tenant, ClientId, "wrong");
            Assert.Throws<AuthenticationFailedException>(() => wrongSecret.SetSecrets(vault, new Dictionary<string, string> { ["a"] = "b" }));

            var helper = new AzureKeyVaultHelper();
            helper.SetManagedIdentityCredential(null);
            var unknown = new Dictionary<string, string> { ["Never-Set-" + Guid.NewGuid().ToString("N")] = "" };
            // A name that was never written gives HTTP 404 as an exception, not an empty value.
            Assert.Equal(404, Assert.Throws<RequestFailedException>(() => helper.GetSecrets(vault, ref unknown)).Status);

            // A host outside the two clouds used above has no authority host, so the helper
            // throws.
            var elsewhere = Assert.Throws<InvalidOperationException>(() => new AzureKeyVaultHelper().CheckKeyVaultAccess(new Uri("https://vault.example.com/")));
            Assert.StartsWith("Azure authority host is not set.", elsewhere.Message);
        }

        [Fact]
        public void TheMetadataServiceAnswersOrGivesNull()
        {
            string document = File.ReadAllText(Path.Combine(TestPaths.Root, "stubs/Azure/instance-metadata.json"));
            Assert.Equal(document, AzureMetadataService.GetAzureEnvironmentInfo());

            // Nothing is expected to listen on port 9 of loopback, so the call fails and the
            // service must return null rather than throw.
            using (new EnvironmentVariable("AZURE_METADATA_URL", "http://127.0.0.1:9"))
                Assert.Null(AzureMetadataService.GetAzureEnvironmentInfo());
        }

        /// <summary>
        /// Sets an environment variable for a while, and puts the old value back.
        /// </summary>
        internal sealed class EnvironmentVariable : IDisposable
        {
            private readonly string _name;
            private readonly string _old;

            public EnvironmentVariable(string name, string value)
            {
                _name = name;
                _old = System.Environment.GetEnvironmentVariable(name);
                System.Environment.SetEnvironmentVariable(name, value);
            }

            /// <summary>
            /// If the variable was unset, _old is null, and setting null deletes it again.
            /// </summary>
            public void Dispose() => System.Environment.SetEnvironmentVariable(_name, _old);
        }
    }
}
