// Stand-in for IIS's configuration API (Microsoft.Web.Administration), which this machine lacks:
// only the members that IisHelper calls. ServerManager reads the applicationHost.config XML named
// by IIS_APPHOST_CONFIG (IIS's own file when unset) and CommitChanges writes it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode { Integrated, Classic }

    public enum StartMode { OnDemand, AlwaysRunning }

    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

    [Flags]
    public enum SslFlags { None = 0, Sni = 1 }

    public class ServerManager
    {
        private readonly string _path = Environment.GetEnvironmentVariable("IIS_APPHOST_CONFIG")
            ?? Path.Combine(Environment.SystemDirectory, "inetsrv", "config", "applicationHost.config");
        private readonly XDocument _document;
        private bool _committed;

        public ServerManager()
        {
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
            XElement host = ConfigurationElement.Child(_document.Root, "system.applicationHost");
            ApplicationPools = new ApplicationPoolCollection(ConfigurationElement.Child(host, "applicationPools"));
            Sites = new SiteCollection(ConfigurationElement.Child(host, "sites"));
            _document.Changing += (sender, e) =>
            {
                if (_committed)
                    throw new InvalidOperationException("The configuration object is read only, because it has been committed by a call to ServerManager.CommitChanges().");
            };
        }

        public ApplicationPoolCollection ApplicationPools { get; }
        public SiteCollection Sites { get; }

        /// <summary>
        /// Writes the file; as in IIS, this ServerManager then refuses further changes.
        /// </summary>
        public void CommitChanges()
        {
            _document.Save(_path);
            _committed = true;
        }
    }

    /// <summary>
    /// An element of the configuration file; its properties are the element's attributes.
    /// </summary>
    public abstract class ConfigurationElement
    {
        internal readonly XElement Element;

        protected ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal static XElement Child(XElement parent, string name)
        {
            XElement child = parent.Element(name);
            if (child == null)
                parent.Add(child = new XElement(name));
            return child;
        }

        protected string Get(string name) => (string)Element.Attribute(name);

        protected void Set(string name, object value) => Element.SetAttributeValue(name, value);
    }

    /// <summary>
    /// The child elements of one name under a parent element.
    /// </summary>
    public abstract class ConfigurationElementCollection<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly XElement _parent;
        private readonly string _name;
        private readonly Func<XElement, T> _wrap;

        internal ConfigurationElementCollection(XElement parent, string name, Func<XElement, T> wrap)
        {
            _parent = parent;
            _name = name;
            _wrap = wrap;
        }

        private List<XElement> Elements => _parent.Elements(_name).ToList();

        public T this[int index] => _wrap(Elements[index]);

        public T this[string name] => this.FirstOrDefault(e => (string)e.Element.Attribute("name") == name);

        public int IndexOf(T element) => Elements.IndexOf(element.Element);

        public void Remove(T element) => element.Element.Remove();

        public void RemoveAt(int index) => Elements[index].Remove();

        protected T AddElement(XElement element)
        {
            _parent.Add(element);
            return _wrap(element);
        }

        public IEnumerator<T> GetEnumerator() => Elements.Select(_wrap).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SiteCollection : ConfigurationElementCollection<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site", e => new Site(e))
        {
        }

        /// <summary>
        /// Characters that IIS does not allow in a site name.
        /// </summary>
        public static char[] InvalidSiteNameCharacters() => new[] { '\\', '/', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>', '*' };

        /// <summary>
        /// A site with its root application, whose root virtual directory is physicalPath, and
        /// one binding.
        /// </summary>
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            long id = this.Select(s => long.TryParse((string)s.Element.Attribute("id"), out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            return AddElement(new XElement("site", new XAttribute("name", name), new XAttribute("id", id),
                new XElement("application", new XAttribute("path", "/"),
                    new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))),
                new XElement("bindings",
                    new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation)))));
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        /// <summary>
        /// Write-only here, as are the other properties below that have only a setter; in IIS's API
        /// they can also be read.
        /// </summary>
        public bool ServerAutoStart
        {
            set => Set("serverAutoStart", value);
        }

        public ApplicationCollection Applications => new(Element);

        public BindingCollection Bindings => new(Child(Element, "bindings"));
    }

    public class BindingCollection : ConfigurationElementCollection<Binding>
    {
        internal BindingCollection(XElement bindings) : base(bindings, "binding", e => new Binding(e))
        {
        }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            return AddElement(new XElement("binding", new XAttribute("protocol", bindingProtocol),
                new XAttribute("bindingInformation", bindingInformation)));
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string BindingInformation => Get("bindingInformation");

        /// <summary>
        /// Kept in the file as hex, as IIS does.
        /// </summary>
        public byte[] CertificateHash
        {
            set => Set("certificateHash", value == null ? null : string.Concat(value.Select(b => b.ToString("X2"))));
        }

        public string CertificateStoreName
        {
            set => Set("certificateStoreName", value);
        }

        public SslFlags SslFlags
        {
            set => Set("sslFlags", value);
        }
    }

    public class ApplicationCollection : ConfigurationElementCollection<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application", e => new Application(e))
        {
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string ApplicationPoolName
        {
            set => Set("applicationPool", value);
        }

        public VirtualDirectoryCollection VirtualDirectories => new(Element);
    }

    public class VirtualDirectoryCollection : ConfigurationElementCollection<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement application) : base(application, "virtualDirectory", e => new VirtualDirectory(e))
        {
        }

        public VirtualDirectory Add(string path, string physicalPath)
        {
            return AddElement(new XElement("virtualDirectory", new XAttribute("path", path), new XAttribute("physicalPath", physicalPath)));
        }
    }

    public class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element)
        {
        }

        public string Path => Get("path");
    }

    public class ApplicationPoolCollection : ConfigurationElementCollection<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add", e => new ApplicationPool(e))
        {
        }

        public ApplicationPool Add(string name)
        {
            return AddElement(new XElement("add", new XAttribute("name", name)));
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public string Name
        {
            set => Set("name", value);
        }

        public string ManagedRuntimeVersion
        {
            set => Set("managedRuntimeVersion", value);
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            set => Set("managedPipelineMode", value);
        }

        public StartMode StartMode
        {
            set => Set("startMode", value);
        }

        public bool AutoStart
        {
            set => Set("autoStart", value);
        }

        public ApplicationPoolProcessModel ProcessModel => new(Child(Element, "processModel"));
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            set => Set("identityType", value);
        }
    }
}
