// Stand-in for the Windows Installer custom-action library (DTF), which this machine lacks: only
// the members that the custom actions call. Properties come from the host (stubs/msiexec), and
// the log goes to the writer it hands in.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly IDictionary<string, string> _properties;
        private readonly TextWriter _log;

        public Session(IDictionary<string, string> properties, TextWriter log)
        {
            _properties = properties;
            _log = log;
        }

        /// <summary>
        /// An installer property; one that is not set reads as an empty string.
        /// </summary>
        public string this[string property] => _properties.TryGetValue(property, out string value) ? value : string.Empty;

        public void Log(string msg)
        {
            lock (_log)
            {
                _log.WriteLine(msg);
                _log.Flush();
            }
        }
    }
}
