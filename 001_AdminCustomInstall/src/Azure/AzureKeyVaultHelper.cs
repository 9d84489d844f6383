/*
 * Reads and writes Key Vault secrets through a SecretClient that is built anew on each call. The
 * credential comes from whichever Set…Credential method ran last, and DefaultAzureCredential is
 * used if none did. Before any client is built, the authority host is resolved: a stored host is
 * kept, otherwise one is inferred from the vault URI's ending. So the first vault URI an instance
 * sees fixes the host for its later calls. GetSecrets writes fetched values back into the caller's
 * dictionary, and both bulk methods return one log line per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Azure;
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;

namespace AdminCustomInstall.Azure;

internal class AzureKeyVaultHelper : AzureBaseHelper
{
    /// <summary>
    /// GetKeyVaultSecretClient throws for None and AzureCli, so only the other three kinds can
    /// produce a client.
    /// </summary>
    public enum KeyVaultCredentialType
    {
        None,
        ManagedIdentity,
        ServicePrinciple,
        DefaultAzureCredential,
        AzureCli,
    }

    private string _managedIdentity;
    /// <summary>
    /// Stays null until SetImplicitAzureAuthorityHost fills it, and that method never replaces a
    /// value already stored.
    /// </summary>
    private Uri _azureAuthorityHost;
    private string _azureTenantId;
    private string _azureClientId;
    private string _azureClientSecret;
    /// <summary>
    /// Read only in the DefaultAzureCredential case; false keeps the interactive browser credential
    /// out of the chain.
    /// </summary>
    private bool _allowInteractiveCredentials;
    /// <summary>
    /// Defaults to DefaultAzureCredential, so a new instance can reach a vault without any
    /// Set…Credential call.
    /// </summary>
    private KeyVaultCredentialType _credentialType = KeyVaultCredentialType.DefaultAzureCredential;

    public AzureKeyVaultHelper(string resourceGroup) : base(resourceGroup)
    {
    }

    public AzureKeyVaultHelper() : base()
    {
    }
    private void SetAzureAuthorityHost(Uri keyVaultUri)
    {
        SetImplicitAzureAuthorityHost(keyVaultUri);
    }

    private void SetAzureAuthorityHost(string azureAuthorityHost)
    {
        _azureAuthorityHost = new(azureAuthorityHost);
    }

    /// <summary>
    /// Each credential setter changes the kind and its own fields but leaves fields stored by the
    /// other setters untouched.
    /// </summary>
    public void SetManagedIdentityCredential(string managedIdentity)
    {
        _credentialType = KeyVaultCredentialType.ManagedIdentity;
        _managedIdentity = managedIdentity;
    }

    public void SetDefaultAzureCredentialCredential(bool allowInteractiveCredentials = false)
    {
        _credentialType = KeyVaultCredentialType.DefaultAzureCredential;
        _allowInteractiveCredentials = allowInteractiveCredentials;
    }

    public void SetServicePrincipleCredential(string azureTenantId, string azureClientId, string azureClientSecret)
    {
        _credentialType = KeyVaultCredentialType.ServicePrinciple;
        _azureClientId = azureClientId;
        _azureClientSecret = azureClientSecret;
        _azureTenantId = azureTenantId;
    }

    /// <summary>
    /// Keys in the dictionary name the secrets to fetch. The loop walks a snapshot of the pairs, so
    /// writing values back does not change the sequence being enumerated. A key keeps its old value
    /// when the response has none. For example, {"DbPassword": ""} ends holding the vault's value,
    /// with one log line added. The log line is added after each fetch returns, even when no value
    /// came back.
    /// </summary>
    public ArrayList GetSecrets(Uri keyVaultUri, ref Dictionary<string,string> secrets)
    {
        ArrayList msgs = new();
        SecretClient client = GetKeyVaultSecretClient(keyVaultUri);
        foreach (KeyValuePair<string, string> secret in new List<KeyValuePair<string, string>>(secrets))
        {
            Response<KeyVaultSecret> response = client.GetSecret(secret.Key);
            msgs.Add($"Key Vault: {keyVaultUri} Get Key={secret.Key}");
            if (response.HasValue)
            {
                secrets[secret.Key] = response.Value.Value;
            }
        }
       
        return msgs;
    }

    private Response<KeyVaultSecret> GetSecret(SecretClient client, string secretName)
    {
        return client.GetSecret(secretName);
    }

    /// <summary>
    /// Pairs are written one at a time, each log line after its write returns. If one write throws,
    /// the earlier secrets stay written and the results list is lost.
    /// </summary>
    public ArrayList SetSecrets(Uri keyVaultUri, Dictionary<string, string> secrets)
    {
        SecretClient client = GetKeyVaultSecretClient(keyVaultUri);
        ArrayList results = new ArrayList();
        foreach (KeyValuePair<string, string> secret in secrets)
        {
            client.SetSecret(secret.Key, secret.Value);
            results.Add($"Key Vault: {keyVaultUri} Key={secret.Key} has been updated. ");
        }

        return results;
    }

    private Response<KeyVaultSecret> SetSecret(SecretClient client, string secretName, string secretValue)
    {
        return client.SetSecret(secretName, secretValue);
    }
    /// <summary>
    /// Builds a client and credential but sends no request, so true means only that a client could
    /// be created. An unrecognized vault URI throws rather than returning false.
    /// </summary>
    public bool CheckKeyVaultAccess(Uri keyVaultUri)
    {
        SecretClient client = GetKeyVaultSecretClient(keyVaultUri);
        return client != null;
    }

    private void SetImplicitAzureAuthorityHost(Uri keyVaultUri)
    {
        if (_azureAuthorityHost is not null)
        {
            return;
        }

        if (keyVaultUri.ToString().EndsWith("usgovcloudapi.net/"))
        {
            _azureAuthorityHost = AzureAuthorityHosts.AzureGovernment;
        }
        else if (keyVaultUri.ToString().EndsWith("azure.net/"))
        {
            _azureAuthorityHost = AzureAuthorityHosts.AzurePublicCloud;
        }
        else
        {
            throw new InvalidOperationException($"Azure authority host is not set. Vault Uri {keyVaultUri} does not conform ");
        }
    }

    /// <summary>
    /// The authority host must be resolved first because every credential's options take it.
    /// </summary>
    private SecretClient GetKeyVaultSecretClient(Uri keyVaultUri)
    {
        SecretClient client = null;
        SetImplicitAzureAuthorityHost(keyVaultUri);
        switch (_credentialType)
        {
            case KeyVaultCredentialType.None:
                throw new InvalidOperationException("Credential type is not set.");
            case KeyVaultCredentialType.ManagedIdentity:
                TokenCredentialOptions managedIdentityTokenCredentialOptions = new()
                {
                    AuthorityHost = _azureAuthorityHost
                };
                client = new(keyVaultUri, new ManagedIdentityCredential(_managedIdentity,
                    managedIdentityTokenCredentialOptions));
                break;
            case KeyVaultCredentialType.ServicePrinciple:
                ClientSecretCredentialOptions servicePrincipleTokenCredential = new()
                {
                    AuthorityHost = _azureAuthorityHost
                };
                client = new(keyVaultUri,
                    new ClientSecretCredential(_azureTenantId, _azureClientId, _azureClientSecret,
                        servicePrincipleTokenCredential));
                break;
            case KeyVaultCredentialType.DefaultAzureCredential:
                DefaultAzureCredentialOptions defaultAzureCredentialOptions = new()
                {
                    AuthorityHost = _azureAuthorityHost,
                    ExcludeInteractiveBrowserCredential = !_allowInteractiveCredentials,
                };
                client = new(keyVaultUri, new DefaultAzureCredential(defaultAzureCredentialOptions));
                break;
            case KeyVaultCredentialType.AzureCli:
                throw new ArgumentOutOfRangeException();
            default:
                throw new ArgumentOutOfRangeException();
        }
        return client;
    }
}
