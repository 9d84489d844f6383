using System.IO;
using System.Net;

namespace AdminCustomInstall.Azure;

internal class AzureMetadataService
{
    public static string GetAzureEnvironmentInfo()
    {

        try
        {
            // Queries the instance metadata endpoint, the link-local address unless
            // AZURE_METADATA_URL names another. The request needs the "Metadata: true" header and
            // gives up after 5000 ms.
            string address = System.Environment.GetEnvironmentVariable("AZURE_METADATA_URL") ?? "http://169.254.169.254";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(address + "/metadata/instance?api-version=2021-02-01");
            req.Method = "GET";
            req.Timeout = 5000;
            req.Headers.Add("Metadata", "true");
            Stream stream = req.GetResponse().GetResponseStream();
            if (stream != null)
            {
                using StreamReader reader = new(stream);
                return reader.ReadToEnd();
            }

        }
        catch
        {
        }

        // Any failure, including running off a cloud VM, yields null rather than an exception.
        return null;
    }
}
