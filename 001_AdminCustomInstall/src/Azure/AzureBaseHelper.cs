/*
 * Holds a resource group name for derived Azure helpers; it is empty unless a constructor or the
 * setter supplies one.
 */
namespace AdminCustomInstall.Azure;

internal class AzureBaseHelper
{
    public string ResourceGroup { get; set; } = string.Empty;


    public AzureBaseHelper()
    {
    }
    public AzureBaseHelper(string resourceGroup)
    {
        ResourceGroup = resourceGroup;
    }
}
