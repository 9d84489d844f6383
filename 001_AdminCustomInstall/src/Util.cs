/*
 * Static helpers for an installer's admin tool. They cover detecting installed .NET runtimes by
 * parsing `dotnet --list-runtimes` output, checking input formats, and building self-signed
 * certificates that go into an X509 store or a .pfx file. They also find and remove stored
 * certificates, read local host addresses, and drive WinForms status text, the browser and the
 * clipboard. Nothing is shared between calls. The only chain is CreateCertificate, which can call
 * RemoveCertificate, which in turn searches through GetCertificate by friendly name.
 */
using SurePassClassLib;
using SurePassClassLib.Saml2Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management.Automation;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace AdminCustomInstall {
    // ReSharper disable once ClassNeverInstantiated.Global
    public class Util {

        public static string GetAssemblyVersionFromFile(string assemblyPath) {
            // FileVersion comes from the file's Win32 version resource, which can differ from the
            // assembly version that GetBuildDate reads.
            var version = FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
            return version;
        }

        /// <summary>
        /// The default "8." matches any 8.x shared runtime, such as "8.0.11". The trailing dot
        /// stops a bare "8" prefix from also matching a line like "80.0.0".
        /// </summary>
        public static bool CheckDotNetVersion(string version = "8.") {

            return IsRuntimeInstalled("Microsoft.NETCore.App", version);
        }

        public static bool IsAspNetCoreRuntimeInstalled(String version = "8.") {

            return IsRuntimeInstalled("Microsoft.AspNetCore.App", version);
        }

        /// <summary>
        /// Each listed line has the form "Name Version [Path]". Appending a space to the name keeps
        /// it from matching longer names with the same prefix. Removing the name and trimming
        /// leaves "8.0.11 [path]", which is then checked with a prefix test. An empty list, for
        /// example when dotnet is missing, gives false.
        /// </summary>
        private static bool IsRuntimeInstalled(string runtimeName, string version) {
            var installed = GetInstalledDotNetRuntimes();
            foreach (var item in installed) {
                if (item.StartsWith(runtimeName + " ", StringComparison.OrdinalIgnoreCase)) {
                    var installedVersion = item.Substring(runtimeName.Length).TrimStart();
                    if (installedVersion.StartsWith(version, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            }
            return false;
        }

        private static IEnumerable<string> GetInstalledDotNetRuntimes() {
            // The shell is not used so that standard output can be redirected and read here, and
            // no console window appears.
            var psi = new ProcessStartInfo {
                FileName = "dotnet",
                Arguments = "--list-runtimes",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try {
                using (var process = Process.Start(psi)) {
                    if (process == null) {
                        // Process.Start can return null without throwing; that case is reported
                        // the same way as a missing CLI.
                        return Array.Empty<string>();
                    }

                    using (var reader = process.StandardOutput) {
                        // Output is read to the end before waiting for exit, so the child cannot
                        // block on a full output pipe while this thread waits for it.
                        string output = reader.ReadToEnd();
                        process.WaitForExit();
                        // Splitting on all three newline forms and dropping empty entries yields
                        // exactly one entry per listed runtime.
                        return output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }
            catch (Win32Exception) {
                // A Win32Exception here means the dotnet executable could not be started, usually
                // because it is not on PATH, so callers see "not installed". Other exceptions
                // propagate.
                return Array.Empty<string>();
            }
        }

        public static bool IsValidGuid(string guidString) {
            return Guid.TryParse(guidString, out _);
        }

        public static bool IsValidIPv4(string ip) {
            return IPAddress.TryParse(ip, out var address) &&
                   address.AddressFamily == AddressFamily.InterNetwork &&
                   address.ToString() == ip;
        }

        public static bool  CheckPhoneNumber (string strPhoneNumber)
        {
            //+xxxxxxx(xxx)xxxx-xxxxxx => +7xxxxxxxxxx
            //xxxxxxx-xxxxxx-xxxx => xxxxxxxxxxx
            if( string.IsNullOrEmpty(strPhoneNumber) )
                return  false ;

            // Only numbers that start with '+' and contain a ')' anywhere reach the regex, so
            // "5551234567" is refused here.
            if( (strPhoneNumber [ 0 ] != '+') || (strPhoneNumber.IndexOf(")",StringComparison.Ordinal) == -1) )
                return  false ;

            // The pattern takes "+", a nonzero digit and more digits, then either a parenthesised
            // digit run or digits between dashes; next comes an optional single 0, a nonzero
            // digit, and then digits, dashes or spaces. For example, "+1(555)123-4567" matches:
            // "+1", "(555)", then "1" and "23-4567".
            Regex regEx = new Regex(@"^(\+[1-9][0-9]*(\([0-9]*\)|-[0-9]*-))?[0]?[1-9][0-9\- ]*$") ;

            return  ( regEx.IsMatch(strPhoneNumber) ) ;
        }

        public static void CopyCertToTrustedStore(X509Certificate2 cert,
            StoreLocation storeLocation, StoreName storeName) {
            // store the cert where the core client can find it.
            var publicCertStore = new X509Store(storeName, storeLocation);
            // Writing to a LocalMachine store needs the process to have sufficient rights;
            // otherwise Open throws to the caller.
            publicCertStore.Open(OpenFlags.ReadWrite);
            publicCertStore.Add(new X509Certificate2(cert)); // just to be safe, we only store the public key
            publicCertStore.Close();

            return;
        }

        public static X509Certificate2 CreateCertificate(string org, string commonName, string friendlyName, List<string> altSubjectName, StoreLocation storeLocation, StoreName storeName, bool deleteExisting, out string trace) {

            // The trace from the removal step is overwritten by the later build step, so it is not
            // returned to the caller.
            if (deleteExisting) {
                RemoveCertificate(friendlyName, storeName, storeLocation, out trace);
            }

            X509Store store = null;

            try {
                // UserName - this is for the cert we will assign to the user. 
                store = new X509Store(storeName, storeLocation);

                // The random password only protects the PFX bytes between building and importing
                // them; it is neither returned nor stored.
                string password = SurePassClassLib.Util.GenerateStrongPassword (30, false);

                // A null result means the helper produced nothing; its trace explains why and is
                // passed back unchanged.
                byte[] pfx = Helper.BuildSelfSignedServerSaml2Pfx(org, commonName, friendlyName, altSubjectName, password, 1, out trace);

                if (pfx == null) {
                    // No cert created, so return a null cert.
                    return null;
                }

                // PersistKeySet keeps the private key in the key store after this object is
                // released, so the certificate added to the store keeps its key. Exportable lets
                // that key be exported later.
                X509Certificate2 cert = new(pfx, password,
                    X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();

                return cert;

            } catch (Exception e1) {
                // Any failure, including store access, yields null with the exception message in
                // the trace.
                trace = "Error creating and storing new cert. Error=" + e1.Message;
            } finally {

                // The store can be null if its constructor threw, which is why the
                // null-conditional call is used.
                store?.Dispose();
            }

            return null;
        }

        public static bool CreateCertificatePfx(string org, string commonName, string friendlyName, List<string> altSubjectName, string password, string path, out string trace) {

            try {
                byte[] pfx = Helper.BuildSelfSignedServerSaml2Pfx(org, commonName, friendlyName, altSubjectName, password, 1/*EXPIRE In 1 YEAR*/, out trace);

                if (pfx == null) {
                    // No cert created, so return false.
                    return false;
                }

                // Loading the bytes with the caller's password checks that the PFX can be opened
                // before it is written. A failure here throws, so no file is written and the
                // method returns false.
                X509Certificate2 cert = new(pfx, password, X509KeyStorageFlags.Exportable);

                // The file holds the private key protected by the caller's password, and it
                // replaces any existing file at that path.
                File.WriteAllBytes(path, pfx);

                return true;

            } catch (Exception e1) {
                trace = "Error creating and storing new cert. Error=" + e1.Message;
            }

            return false;
        }

        #region Cert Functions
        public static string GetCommonNameFromDistinguishedName(string list) {

            // Tokens are split on commas and then on '='. The key must equal "CN" exactly and
            // case-sensitively, with no surrounding spaces, and a value that contains a comma or
            // '=' is cut short. Example: "CN=host,O=Org" gives "host". If no token matches, the
            // result is empty.
            string[] nameTkns = list.Split(new char[] {','});

            string cn = string.Empty;

            foreach (string item in nameTkns) {

                string[] keyVal = item.Split('=');
                if (keyVal[0] == "CN") {
                    cn = keyVal[1];
                    break;
                }
            }

            return cn;
        }

        public static bool RemoveCertificate(string search, StoreName storeName, StoreLocation storeLocation,
            out string trace) {

            var publicCertStore = new X509Store(storeName, storeLocation);

            try {

                // GetCertificate reports a missing match by throwing, which lands in the catch
                // below and returns false with the exception text in the trace.
                X509Certificate2 cert = GetCertificate(search, storeLocation, storeName, FindCertBy.FriendlyName);
                if (cert == null) {
                    // No cert to remove - all is well.
                    trace = $"Cert {search} from {storeName}/{storeLocation} does not exist.";
                    return true;
                }

                // Open Store and remove the cert
                publicCertStore.Open(OpenFlags.ReadWrite);
                // The store removes the certificate matching this copy, not the copy itself.
                publicCertStore.Remove(cert);
                publicCertStore.Close();
                publicCertStore.Dispose();
            } catch (Exception e) {
                trace = $"Error removing cert {search} from {storeName}/{storeLocation}. Error=Exception {e} ";
                return false;
            }

            trace = $"Cert {search} from {storeName}/{storeLocation} has been removed.";
            return true;
        }

        /// <summary>
        /// This selects which certificate property GetCertificate compares against the search text.
        /// </summary>
        public enum FindCertBy {
            Thumbprint,
            FriendlyName,
            Subject
        }

        /// <summary>
        /// Return the requested cert.
        /// You can search by Thumbprint, FriendlyName or Subject 
        /// </summary>
        /// <param name="search"></param>
        /// <param name="storeLocation"></param>
        /// <param name="storeName"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public static X509Certificate2 GetCertificate(string search, StoreLocation storeLocation, StoreName storeName, FindCertBy searchType) {

            var publicCertStore = new X509Store(storeName, storeLocation);
            X509Certificate2Collection certs = null;

            publicCertStore.Open(OpenFlags.ReadOnly);

            try {
                certs = publicCertStore.Certificates;
                foreach (X509Certificate2 cert in certs) {
                    // Certificates without a thumbprint are skipped for every search type.
                    if (cert.Thumbprint != null)
                    {
                        switch (searchType) {
                            case FindCertBy.Thumbprint:
                                // Thumbprint and friendly name are matched case-insensitively by
                                // lowercasing both sides and requiring exact equality.
                                if (string.Compare(cert.Thumbprint.ToLower(), search.ToLower(), StringComparison.Ordinal) == 0)
                                    return new X509Certificate2(cert);

                                break;

                            case FindCertBy.FriendlyName:
                                if (string.Compare(cert.FriendlyName.ToLower(), search.ToLower(), StringComparison.Ordinal) == 0)
                                    return new X509Certificate2(cert);

                                break;

                            case FindCertBy.Subject: //+= "CN="
                                // A subject search is a substring test on "CN=" plus the search
                                // text, so "web" also matches "CN=webserver". The first match in
                                // store order wins.
                                string CN = "CN=" + search;
                                if ((cert.Subject != null) && (cert.Subject.ToLower().Contains(CN.ToLower())))
                                    return new X509Certificate2(cert);

                                break;

                            default:
                                // This is a programming error. Deliberately crash to emphasize this is a fatal error.
                                throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
                        }
                    }
                }

                // if we drop thru here we didn't find it
                // This is an exceptional scenario - throw an exception.
                throw new ApplicationException (string.Format ("GetCertificate() - No certificate was found for search {0} search type = {1}"
                    , search, searchType));
            } finally {

                // Every certificate from the enumerated collection is reset to release its handle.
                // That is why each match is returned as a new copy, which stays usable after this
                // cleanup.
                if (certs != null) {
                    var certEnum = certs.GetEnumerator();
                    while (certEnum.MoveNext())
                        certEnum.Current.Reset();
                }

                publicCertStore.Close();
            }
        }
        #endregion

        public static IPAddress[] GetLocalIpAddresses()
        {
            // Addresses come from resolving the local host name through DNS, in the order the
            // resolver gives them, and may include IPv6 and loopback entries.
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        }

        public static string GetDnsHostName()
        {
            return Dns.GetHostName();
        }

        // Get the first local IPV4 address in the system.
        public static string GetFirstLocalIpAddress()
        {

            // The first IPv4 address in resolver order is chosen. If there is none, an exception
            // is thrown instead of returning an empty value.
            IPAddress[] ips = GetLocalIpAddresses();

            foreach (IPAddress ip in ips)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        public static string FormatJson(string json) {
            // The text is re-indented by parsing and serializing again; property order is kept,
            // and invalid JSON throws from the parser.
            dynamic parsedJson = JsonConvert.DeserializeObject(json);
            return JsonConvert.SerializeObject(parsedJson, Newtonsoft.Json.Formatting.Indented);
        }

        // Display supporting functions ///////////////////////////////////////////

        public static void SetMessageBoxSuccess(Control control, string message) {
            // The success and error variants change only the foreground colour and keep the
            // control's current background; the info variant resets both.
            SetMessageBox(control, message, Color.Green);
        }

        public static void SetMessageBoxError (Control control, string message) {
            SetMessageBox(control, message, Color.Red);
        }

        public static void SetMessageBoxInfo(Control control, string message) {
            SetMessageBox(control, message, Color.Black, Color.White);
        }

        public static void SetMessageBox (Control control, string message, Color foreColor, Color backColor) {
            control.ForeColor = foreColor;
            control.BackColor = backColor;
            control.Text = message;
        }

        public static void SetMessageBox(Control control, string message, Color foreColor) {
            control.ForeColor = foreColor;
            control.Text = message;

        }

        ///
        /// <param name="url">URL of the site</param>
        /// <param name="textBox">If defined, we will write some output to it.</param>
        /// <returns>false if there is an error</returns>
        public static bool OpenBrowserWindow (string url, TextBox textBox) {
            // Use this syntax to prevent a false positive in SonarQube:
            // https://rules.sonarsource.com/csharp/RSPEC-4830
            // "ProcessStartInfo" should be used to start a process securely
            
            try {
                // With shell execution, Windows opens the target with its registered handler, so
                // any string the shell can open is launched, not only web addresses.
                Process.Start(new ProcessStartInfo {
                    FileName = url,
                    UseShellExecute = true // Required for Windows to open default browser
                });

                // The text box is optional; without it, the result is reported only through the
                // return value.
                if (textBox != null)
                    textBox.Text = "Web page: " + url + " opened in your browser. ";
                return true;
            } catch (Exception e) {
                if (textBox != null)
                    textBox.Text = "Error opening web page: " + url + ". " + e.Message;
            }

            return false;
        }

        // We need this for queries to see exactly what resources we have got
        public static string[] GetAssemblyResourceNames() {

            // These are the resource names embedded in whichever assembly contains this class.
            var a = Assembly.GetExecutingAssembly();
            return a.GetManifestResourceNames();
        }

        public static bool CopyToClipboard (string copyBuffer, TextBox textBox, string messageSuccess) {

            // An empty success message falls back to a default, but an empty buffer returns false
            // without touching the text box.
            if (string.IsNullOrEmpty(messageSuccess))
                messageSuccess = "Data copied to clipboard";

            if (string.IsNullOrEmpty (copyBuffer))
                return false ;

            try
            {
                // Clipboard access requires an STA thread; if it fails on any thread, the
                // exception is caught and shown as an error.
                Clipboard.SetText (copyBuffer) ;

                if (textBox != null)
                    SetMessageBoxSuccess(textBox, messageSuccess);

                return  true ;
            }
            catch (Exception e)
            {
                if (textBox != null)
                    SetMessageBoxError(textBox, "Error copying to clipboard. " + e.Message) ;
            }
    
            return  false ;
        }

        

        /// <summary>
        /// Get the build date. This can be used internally for this app, or when you need it for a support call.
        /// </summary>
        /// <returns>Distribution build date in the text box</returns>
        public static string GetBuildDate() {

            // The version is read from the executing assembly and its full four-part string is
            // passed on, producing "Build Date: a.b.c.d [MM-dd-yy]".
            return ($"Build Date: {Assembly.GetExecutingAssembly().GetName().Version} [{GetBuildDateFromAssembly(Assembly.GetExecutingAssembly().GetName().Version.ToString())}]");
        }

        /// <summary>
        /// Get the build date from the assembly version
        /// </summary>
        /// <returns></returns>
        public static string GetBuildDateFromAssembly (string build) {

            string buildDate = string.Empty;

            try {
                var tkns = build.Split('.');

                if (tkns.Length == 4) {
                    // The third version part is taken as a day count added to the start of the
                    // year 2000 and then formatted as MM-dd-yy.
                    DateTime bld = new DateTime (2000, 1, 1, 0, 0, 0);

                    bld = bld.AddDays (Convert.ToDouble (tkns [2]));
                    buildDate = bld.ToString("MM-dd-yy");
                }
            } catch (Exception) {
            }

            // The result is empty when the version does not have four parts or when the third part
            // is not numeric.
            return buildDate;
        }

        // As we are building web apps, it's good to verify a URL before using it.
        public static bool VerifyUrl(string url, out HttpStatusCode statusCode, out string error) {

            // Initialize out parameters
            statusCode = default(HttpStatusCode);
            error = string.Empty;

            try {
                // Create HTTP request to the specified URL
                var request = (HttpWebRequest)WebRequest.Create(url);

                // Configure the request
                request.Method = "GET";
                // The 30000 ms timeout covers getting the response, and redirects are followed, so
                // the status reported is that of the final target.
                request.Timeout = 30000; // 30 seconds timeout

                // Get response
                using (var response = (HttpWebResponse)request.GetResponse()) {

                    statusCode = response.StatusCode;
                    // Only 200 counts as success; another success code, such as 204, returns false
                    // with the status set and an empty error.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException ex) {
                // Handle web exceptions to get status code

                if (ex.Response is HttpWebResponse response) {
                    // GetResponse throws for 4xx and 5xx statuses, so the code is recovered from
                    // the exception's response. Timeouts and DNS failures have no response and
                    // leave the status at its default of zero.
                    statusCode = response.StatusCode;
                }
                // Closing the error response frees its connection.
                ex.Response?.Close();
                error = ex.Message;
                return false;
            }
            catch (UriFormatException ex) {
                // A malformed or relative address is reported like any other failure.
                error = ex.Message;
                // For a malformed address, the status stays zero and the parser's message is
                // returned as the error.
                return false;
            }
        }
    }
}
