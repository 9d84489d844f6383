using System.IO;
using System.Net;

namespace AdminCustomInstall.Azure;

internal class AzureMetadataService
{
    public static string GetAzureEnvironmentInfo()
    {

        try
        {
            // Queries the fixed link-local instance metadata endpoint. The request needs the
            // "Metadata: true" header and gives up after 5000 ms.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://169.254.169.254/metadata/instance?api-version=2021-02-01");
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
