// Stand-in for the Windows Installer host (msiexec), which this machine lacks: only its part of
// running one custom action. Usage: msiexec.exe <custom action dll> <action> [NAME=value ...]
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace MsiExec
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: msiexec.exe <custom action dll> <action> [NAME=value ...]");
                return 2;
            }

            var properties = args.Skip(2).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            MethodInfo action = Assembly.LoadFrom(Path.GetFullPath(args[0])).GetExportedTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Single(m => m.Name == args[1] && m.IsDefined(typeof(CustomActionAttribute)));

            var result = (ActionResult)action.Invoke(null, new object[] { new Session(properties, Console.Out) });
            Console.WriteLine("ActionResult=" + result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
