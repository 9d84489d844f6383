/*
 * Tests for the installer's helper classes, each run against real system resources: a temporary
 * IIS configuration file, the current user's certificate stores, a shell, the dotnet runtimes on
 * the machine, and a local HTTP listener. Each test builds its own inputs in a fresh temporary
 * folder or under a random name, so earlier runs leave nothing it can collide with. The IIS test
 * points the helper at its file through an environment variable, then reads the written XML back
 * to check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using AdminCustomInstall.AzureHelpers;
using AdminCustomInstall.dotNetConfigurationParser;
using AdminCustomInstall.IISHelpers;
using Microsoft.Web.Administration;
using Xunit;

namespace AdminCustomInstall.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Gives each caller its own folder, named with a random GUID in "N" form (32 hex digits,
        /// no dashes), so tests never share or overwrite files.
        /// </summary>
        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "helpers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void IisSitesAreWrittenOnceEachAndInvalidOnesAreLeftOut()
        {
            string folder = TempFolder();
            string config = Path.Combine(folder, "applicationHost.config");
            // Local factory for a site whose primary binding is HTTPS on 443 or HTTP on 80, with
            // host "<name>.example.com" and the thumbprint bytes AB 01. The lists start empty so
            // single sites can add extra bindings or virtual directories.
            IisSiteInfo Site(string name, string path, bool https) => new()
            {
                SiteName = name, PhysicalPath = path, AutoStart = true, ManagedRuntimeVersion = "v4.0",
                ProcessModelIdentityType = ProcessModelIdentityType.ApplicationPoolIdentity,
                PrimaryBinding = new IisBindingInfo { https = https, Port = https ? "443" : "80", HostName = name + ".example.com", CertThumbPrint = new byte[] { 0xAB, 0x01 } },
                IisVirtualDirectories = new List<IisVirtualDirectoryInfo>(), IisBindings = new List<IisBindingInfo>()
            };
            var mfa = Site("mfa", folder, true);
            mfa.IisBindings.Add(new IisBindingInfo { Port = "8443", HostName = "mfa2.example.com", CertThumbPrint = new byte[] { 0xCD } });
            var api = Site("api", folder, false);
            api.IisVirtualDirectories.Add(new IisVirtualDirectoryInfo { VirtualPath = "/docs", PhysicalPath = folder });
            // The last two sites are meant to be rejected: one has a slash in its name and the
            // other points at a folder that was never created.
            var sites = new List<IisSiteInfo> { mfa, api, Site("bad/name", folder, false), Site("missing", Path.Combine(folder, "none"), false) };

            // The helper writes to the file named by this variable, and the using block limits the
            // setting to these two calls.
            using (new AzureTests.EnvironmentVariable("IIS_APPHOST_CONFIG", config))
            {
                // Creating the same sites twice must still succeed, and the assertions below show
                // that the second run adds no duplicate sites or pools.
                Assert.True(IisHelper.CreateIisSites(sites));
                Assert.True(IisHelper.CreateIisSites(sites));
            }

            XElement host = XDocument.Load(config).Root.Element("system.applicationHost");
            // Only the two valid sites remain, in input order, so the invalid ones were skipped
            // without failing the whole call.
            Assert.Equal(new[] { "mfa", "api" }, host.Element("sites").Elements("site").Select(s => (string)s.Attribute("name")));
            XElement site = host.Element("sites").Elements("site").First();
            Assert.Equal("true", (string)site.Attribute("serverAutoStart"));
            // Each binding's attribute values are joined in document order: protocol,
            // "*:port:host", the thumbprint as uppercase hex, the store name and the SNI flag. The
            // extra binding was created without https set, yet it is still written as https.
            Assert.Equal(new[] { "https *:443:mfa.example.com AB01 My Sni", "https *:8443:mfa2.example.com CD My Sni" },
                site.Element("bindings").Elements("binding").Select(b => string.Join(" ", b.Attributes().Select(a => a.Value))));
            // Each site's root application runs in a pool named after the site.
            Assert.Equal("mfa", (string)site.Element("application").Attribute("applicationPool"));
            // The api site keeps its root directory "/" and adds the "/docs" directory after it.
            Assert.Equal(new[] { "/", "/docs" }, host.Element("sites").Elements("site").Last().Element("application").Elements("virtualDirectory").Select(v => (string)v.Attribute("path")));
            XElement pool = host.Element("applicationPools").Elements("add").Single(p => (string)p.Attribute("name") == "api");
            // The pool settings are read in a fixed attribute order, so one string comparison
            // checks all four values.
            Assert.Equal("v4.0 Integrated AlwaysRunning true", string.Join(" ", new[] { "managedRuntimeVersion", "managedPipelineMode", "startMode", "autoStart" }.Select(a => (string)pool.Attribute(a))));
            Assert.Equal("ApplicationPoolIdentity", (string)pool.Element("processModel").Attribute("identityType"));
            // Two pools only: the rejected sites get no pool, and the second run adds no copies.
            Assert.Equal(2, host.Element("applicationPools").Elements("add").Count());
        }

        [Fact]
        public void CertificatesAreCreatedFoundCopiedAndExported()
        {
            // A random eight-character subject keeps this certificate apart from any left in the
            // CurrentUser store by earlier runs.
            string subject = "installer-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            X509Certificate2 cert = Util.CreateCertificate("Example", subject, subject, new List<string> { subject + ".example.com" },
                StoreLocation.CurrentUser, StoreName.My, false, out string trace);
            Assert.True(cert != null, trace);
            // The subject comes out with the common name first and the organization second.
            Assert.Equal($"CN={subject}, O=Example", cert.Subject);
            // The extension looked up by this OID must carry the DNS name passed in the list.
            Assert.Contains(subject + ".example.com", cert.Extensions["2.5.29.17"].Format(false));
            // The range allows for rounding and a leap day around a validity of about one year.
            Assert.InRange((cert.NotAfter - cert.NotBefore).TotalDays, 364, 367);

            // A lowercase thumbprint still finds the certificate, so the thumbprint search ignores
            // case.
            Assert.Equal(cert.Thumbprint, Util.GetCertificate(cert.Thumbprint.ToLower(), StoreLocation.CurrentUser, StoreName.My, Util.FindCertBy.Thumbprint).Thumbprint);
            Assert.Equal(cert.Thumbprint, Util.GetCertificate(subject, StoreLocation.CurrentUser, StoreName.My, Util.FindCertBy.Subject).Thumbprint);
            // A subject that matches nothing throws rather than returning null.
            Assert.Throws<ApplicationException>(() => Util.GetCertificate("no-such-cert", StoreLocation.CurrentUser, StoreName.My, Util.FindCertBy.Subject));

            Util.CopyCertToTrustedStore(cert, StoreLocation.CurrentUser, StoreName.TrustedPeople);
            X509Certificate2 copy = Util.GetCertificate(cert.Thumbprint, StoreLocation.CurrentUser, StoreName.TrustedPeople, Util.FindCertBy.Thumbprint);
            // The copy placed in TrustedPeople holds only the public part.
            Assert.False(copy.HasPrivateKey);

            // Mono's stores keep no friendly names (README), so removing by one fails here.
            Assert.False(Util.RemoveCertificate(subject, StoreName.My, StoreLocation.CurrentUser, out trace));
            // On failure the trace begins with the subject and the store as "Name/Location".
            Assert.StartsWith($"Error removing cert {subject} from My/CurrentUser.", trace);

            string pfx = Path.Combine(TempFolder(), "cert.pfx");
            // The PFX is written to a separate temporary folder and protected with the password
            // given here.
            Assert.True(Util.CreateCertificatePfx("Example", subject, subject, new List<string> { subject }, "Pfx-Pass-1", pfx, out trace));
            // Loading with the same password proves the file and its password match, and the
            // private key must come along.
            var exported = new X509Certificate2(pfx, "Pfx-Pass-1");
            Assert.True(exported.HasPrivateKey);
            Assert.Equal($"CN={subject}, O=Example", exported.Subject);
        }

        [Fact]
        public void AzureCliCommandsRunThroughTheShell()
        {
            // Quoting reaches the shell intact: "two words" stays a single argument to printf. A
            // zero exit code gives true and an empty error text.
            Assert.Equal((true, "two words|x|", ""), AzureCli.RunAzCliCommand("printf \"%s|\" \"two words\" x"));
            // Pipes and redirections run in the shell. The nonzero exit code gives false, stdout
            // holds "0ut\n" from tr, and stderr holds "bad\n".
            Assert.Equal((false, "0ut\n", "bad\n"), AzureCli.RunAzCliCommand("echo out | tr o 0 ; echo bad >&2 ; exit 3"));
            // More error text than a pipe holds, written before the output closes.
            var flood = Task.Run(() => AzureCli.RunAzCliCommand("head -c 100000 /dev/zero >&2 ; echo done"));
            // The 30-second wait turns a blocked read of the two streams into a test failure
            // rather than a hang.
            Assert.True(flood.Wait(TimeSpan.FromSeconds(30)));
            // All 100000 bytes of error output must arrive, along with the later stdout line.
            Assert.Equal((true, "done\n", 100000), (flood.Result.result, flood.Result.stdOutput, flood.Result.stdError.Length));
        }

        [Fact]
        public void ConfigurationFilesAreReadThroughTheConfigurationApi()
        {
            string folder = TempFolder();
            // appSecrets is declared as a custom section of the AppSettingsSection type, so the
            // file has to be read through the configuration API. appSettings holds the server
            // address under Authorization.ServerURL.
            const string withUrl = "<configuration><configSections><section name=\"appSecrets\" type=\"System.Configuration.AppSettingsSection, System.Configuration\"/></configSections>" +
                "<appSecrets><add key=\"k\" value=\"v\"/></appSecrets><appSettings><add key=\"Authorization.ServerURL\" value=\"https://mfa.example.com\"/></appSettings></configuration>";
            File.WriteAllText(Path.Combine(folder, "web.config"), withUrl);
            File.WriteAllText(Path.Combine(folder, "app.config"), "<configuration><appSettings/></configuration>");

            // No assertion follows, so the test passes as long as neither constructor throws.
            new ConfigurationFileParser(folder);
            // app.config has no server address.
            new ConfigurationFileParser(folder, ConfigurationFileParser.ConfigFileType.App);
        }

        [Fact]
        public void RuntimesAreReadFromDotnet()
        {
            // These results depend on the runtimes installed on the test machine. A "10." prefix
            // must match an installed runtime and "7." must match none.
            Assert.True(Util.CheckDotNetVersion("10."));
            Assert.False(Util.CheckDotNetVersion("7."));
            Assert.True(Util.IsAspNetCoreRuntimeInstalled("10.0"));
            Assert.False(Util.IsAspNetCoreRuntimeInstalled("1.0"));
        }

        [Fact]
        public void VerifyUrlReportsTheStatus()
        {
            // A random port in 41000–41999 lowers the chance of clashing with another listener.
            int port = new Random().Next(41000, 42000);
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                // The listener answers exactly two requests, one for each call below that has a
                // valid address. The malformed address never reaches it.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = listener.GetContext();
                    // Only "/ok" returns 200, and every other path returns 404.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                    context.Response.Close();
                }
            });

            Assert.True(Util.VerifyUrl($"http://127.0.0.1:{port}/ok", out HttpStatusCode status, out string error));
            // Success leaves the error text empty.
            Assert.Equal((HttpStatusCode.OK, ""), (status, error));
            Assert.False(Util.VerifyUrl($"http://127.0.0.1:{port}/missing", out status, out error));
            // A 404 still reports its status code, together with an error text.
            Assert.Equal(HttpStatusCode.NotFound, status);
            Assert.NotEmpty(error);
            // An address that cannot be parsed fails before any request is sent and still sets an
            // error.
            Assert.False(Util.VerifyUrl("not a url", out status, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void UtilRulesFollowTheirDocumentation()
        {
            // The third version part is a day count added to a fixed base date, and the result is
            // formatted as MM-dd-yy. Three parts, or a part that is not a number, give an empty
            // string.
            Assert.Equal(new DateTime(2000, 1, 1).AddDays(9000).ToString("MM-dd-yy"), Util.GetBuildDateFromAssembly("1.0.9000.1"));
            Assert.Equal("", Util.GetBuildDateFromAssembly("1.0.9000"));
            Assert.Equal("", Util.GetBuildDateFromAssembly("1.0.x.1"));

            // Only a leading CN component is returned. When CN comes after another component, the
            // result is empty.
            Assert.Equal("host", Util.GetCommonNameFromDistinguishedName("CN=host,O=Org"));
            Assert.Equal("", Util.GetCommonNameFromDistinguishedName("O=Org, CN=host"));

            // The number must start with "+" and have the area code in parentheses. Dropping
            // either makes it invalid.
            Assert.True(Util.CheckPhoneNumber("+1(555)1234567"));
            Assert.False(Util.CheckPhoneNumber("+15551234567"));
            Assert.False(Util.CheckPhoneNumber("1(555)1234567"));

            Assert.True(Util.IsValidIPv4("10.0.0.1"));
            Assert.False(Util.IsValidIPv4("10.0.1"));
            Assert.False(Util.IsValidIPv4("::1"));
            Assert.True(Util.IsValidGuid("0f8fad5b-d9cb-469f-a165-70867728950e"));
            Assert.False(Util.IsValidGuid("0f8fad5b"));

            // The JSON is indented with two spaces and the platform's newline.
            Assert.Equal("{" + Environment.NewLine + "  \"a\": [" + Environment.NewLine + "    1" + Environment.NewLine + "  ]" + Environment.NewLine + "}", Util.FormatJson("{\"a\":[1]}"));
            // The first local address returned must be IPv4.
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, IPAddress.Parse(Util.GetFirstLocalIpAddress()).AddressFamily);
            Assert.Equal("1.0.0.0", Util.GetAssemblyVersionFromFile(typeof(Util).Assembly.Location));
        }
    }
}
