using System;
using System.Collections.Generic;
using Microsoft.Web.Administration;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;


namespace AdminCustomInstall.IISHelpers
{
    public class IisHelper
    {
            /// <summary>
        /// Create an IIS Web site
        /// </summary>
        /// <param name="sites">sites to add</param>
        public static bool CreateIisSites(List<IisSiteInfo> sites)
        {
            // Each site commits its removals and hands back a new ServerManager; the site's
            // additions stay pending until the next site's commit or the CommitChanges below.
            ServerManager serverManager = new ServerManager();
            foreach (IisSiteInfo siteInfo in sites)
            {
                CreateIisSite(ref serverManager, siteInfo);
            }
            // Any exception from CreateIisSite propagates before this point, so the method returns
            // true only after a commit.
            serverManager.CommitChanges();          
            return true;
        }

        /// <summary>
        /// Validate a site name and path
        /// </summary>
        private static bool ValidateSiteNameAndPath(IisSiteInfo siteInfo)
        {
            // InvalidSiteNameCharacters comes from Microsoft.Web.Administration, so the check
            // follows the rules IIS itself enforces for site names.
            char[] invalidSiteNameChars = SiteCollection.InvalidSiteNameCharacters();
            if (siteInfo.SiteName.IndexOfAny(invalidSiteNameChars) > -1)
            {
                return false;
            }
            if (Directory.Exists(siteInfo.PhysicalPath) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create the IIS Web Site
        /// </summary>
        private static bool CreateIisSite(ref ServerManager serverManager, IisSiteInfo siteInfo)
        {
            // The application pool always takes the site's name, so each site gets its own pool
            // and recreating the site replaces that pool.
            string appPoolName = siteInfo.SiteName;
           

            // An invalid name or missing path stops this site before anything is changed.
            if (!ValidateSiteNameAndPath(siteInfo))
                return false;

            //Remove site and app pool if exists
            if (serverManager.Sites[siteInfo.SiteName] != null)
            {
                serverManager.Sites.Remove(serverManager.Sites[siteInfo.SiteName]);
            }
            var pool = serverManager.ApplicationPools[appPoolName];
            if(pool != null)
            {
                serverManager.ApplicationPools.Remove(pool);
            }
            // This commit writes the removals before the site and pool are added again under the
            // same names. A committed ServerManager is read-only, so a new one takes the additions.
            serverManager.CommitChanges();
            serverManager = new ServerManager();

            //Create new Web site
            Site newSite = serverManager.Sites.Add(siteInfo.SiteName, CreateBindingProtocolInfo(siteInfo.PrimaryBinding.https),
                                  CreateBindingInfo(siteInfo.PrimaryBinding), siteInfo.PhysicalPath);

            if (siteInfo.PrimaryBinding.https)
            {
                // Bindings[0] is the primary binding created by Sites.Add just above; certificate
                // settings only apply when it is https.
                newSite.Bindings[0].CertificateHash = siteInfo.PrimaryBinding.CertThumbPrint;
                newSite.Bindings[0].CertificateStoreName = siteInfo.PrimaryBinding.CertStoreName;
                // SNI lets several https sites share one IP and port, told apart by host name.
                newSite.Bindings[0].SslFlags = SslFlags.Sni;
            }

            newSite.ServerAutoStart = siteInfo.AutoStart;

            // appNum stays 0, so every virtual directory and the pool assignment go to the site's
            // root application.
            int appNum = 0;

            //Create virtual directories
            foreach (IisVirtualDirectoryInfo vDirInfo in siteInfo.IisVirtualDirectories)
            {
                newSite.Applications[appNum].VirtualDirectories.Add(vDirInfo.VirtualPath, vDirInfo.PhysicalPath);
            }

            //Create app pool
            CreateIisAppPool(serverManager, siteInfo, appPoolName);
            // The site is looked up again by name; it resolves to newSite, which was added to this
            // same ServerManager.
            serverManager.Sites[siteInfo.SiteName].Applications[appNum].ApplicationPoolName = appPoolName;

            //Add each binding
            foreach (IisBindingInfo binding in siteInfo.IisBindings)
            {
                // Each extra binding first removes any existing binding with the same
                // "*:port:host" text, so repeated entries do not pile up.
                CreateIisBindings(serverManager, siteInfo, binding);
            }

            return true;
        }

        /// <summary>
        /// Create Application pool
        /// </summary>
        private static bool CreateIisAppPool(ServerManager serverManager, IisSiteInfo siteInfo, string appPoolName)
        {
            // Add application pool
            var appPool = serverManager.ApplicationPools.Add(appPoolName);

            // Configure application pool
            appPool.Name = appPoolName;
            // This is the CLR version string, such as "v4.0"; an empty string means no managed
            // code.
            appPool.ManagedRuntimeVersion = siteInfo.ManagedRuntimeVersion;

            appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
            // AlwaysRunning starts the worker process when the pool starts instead of on the first
            // request.
            appPool.StartMode = StartMode.AlwaysRunning;
            appPool.AutoStart = true;

            //Set Identity
            appPool.ProcessModel.IdentityType = siteInfo.ProcessModelIdentityType;
           

            return true;
        }

        /// <summary>
        /// Create binding protocol
        /// </summary>
        private static string CreateBindingProtocolInfo(bool https)
        {
            if (https == false)
            {
                return "http";
            }
            return "https";
        }
        /// <summary>
        /// Create binding info
        /// </summary>
        private static string CreateBindingInfo(IisBindingInfo bindingInfo)
        {
            // Example: Port "443" with HostName "mfa.example.com" gives "*:443:mfa.example.com";
            // "*" listens on all IP addresses, and an empty host name matches any host.
            return "*:" + bindingInfo.Port + ":" + bindingInfo.HostName;
        }

        /// <summary>
        /// Create Iis Web bindings
        /// </summary>       
        private static bool CreateIisBindings(ServerManager serverManager, IisSiteInfo siteInfo, IisBindingInfo bindingInfo)
        {
            
                // Any failure while adding a binding is caught and dropped, so the site is still
                // committed without that binding and the method still returns true.
                try { 

                    //Remove
                    RemoveIisBinding(serverManager, siteInfo, bindingInfo);

                    Binding binding = serverManager.Sites[siteInfo.SiteName].Bindings.Add(CreateBindingInfo(bindingInfo), CreateBindingProtocolInfo(bindingInfo.https));
                    if (bindingInfo.https)
                    {
                        binding.CertificateHash = bindingInfo.CertThumbPrint;
                        binding.CertificateStoreName = bindingInfo.CertStoreName;
                        binding.SslFlags = SslFlags.Sni;
                    }
                }
                catch(Exception ex)
                {
                    string temp = ex.ToString();
                }           

            return true;
        }

        /// <summary>
        /// Remove existing binding to prevent duplicates (not an option in WebSitesList)
        /// </summary>
        private static bool RemoveIisBinding(ServerManager serverManager, IisSiteInfo siteInfo, IisBindingInfo bindingInfo)
        {
            try
            {
                // RemoveAt changes the collection while it is being enumerated; the catch below
                // swallows the exception this may raise.
                foreach (Binding curBinding in serverManager.Sites[siteInfo.SiteName].Bindings)
                {
                    int findIdx = -1;
                    if (curBinding.BindingInformation == CreateBindingInfo(bindingInfo))
                    {
                        findIdx = serverManager.Sites[siteInfo.SiteName].Bindings.IndexOf(curBinding);
                    }

                    if (findIdx != -1)
                    {
                        serverManager.Sites[siteInfo.SiteName].Bindings.RemoveAt(findIdx);
                    }
                }
            }
            catch (Exception)
            {
                //if binding does not exist (first time app is installed)
            }


            return true;
        }
    }


    /// <summary>
    /// SiteName, PhysicalPath, PrimaryBinding and both lists must be set; CreateIisSite reads them
    /// without null checks.
    /// </summary>
    public class IisSiteInfo
    {
        public IisSiteInfo()
        {

        }
        /// <summary>
        /// IisSiteInfo
        /// </summary>       
        public string SiteName { get; set; }
        public bool AutoStart { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public string DnsName { get; set; }
        public string PhysicalPath { get; set; }

        public ProcessModelIdentityType ProcessModelIdentityType { get; set; }
        public IisBindingInfo PrimaryBinding { get; set; }

        public List<IisVirtualDirectoryInfo> IisVirtualDirectories { get; set; }
        public List<IisBindingInfo> IisBindings { get; set; }
    }

    /// <summary>
    /// IisVirtualDirectoryInfo
    /// </summary>
    public class IisVirtualDirectoryInfo
    {
        public IisVirtualDirectoryInfo()
        {

        }
        public string VirtualPath { get; set; }

        public string PhysicalPath { get; set; }
    }
    /// <summary>
    /// IisBindingInfo
    /// </summary>
    public class IisBindingInfo
    {
        /// <summary>
        /// The defaults describe an https binding on port 443 whose certificate is looked up in the
        /// "My" store by thumbprint.
        /// </summary>
        public string Port { get; set; } = "443";
        public bool https { get; set; } = true;
        public string CertStoreName { get; set; } = "My";

        public IisBindingInfo()
        {

        }

        public string HostName { get; set; }

        /// <summary>
        /// This hash is written to Binding.CertificateHash; it is only used when https is true.
        /// </summary>
        public byte[] CertThumbPrint { get; set; }
    }
}
