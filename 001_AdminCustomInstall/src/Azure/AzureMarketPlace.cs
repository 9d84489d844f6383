/*
 * Exposes a static marketplace configuration lookup whose only result is null.
 */
namespace AdminCustomInstall.Azure;

internal class AzureMarketPlace
{
    public static string GetAzureMarketPlaceConfigInfo()
    {
        return null;
    }
}
