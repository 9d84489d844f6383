using System;
using System.IO;

namespace AdminCustomInstall.Tests
{
    internal static class TestPaths
    {
        /// <summary>
        /// The checkout's root: the first folder above the tests that holds the solution.
        /// </summary>
        public static string Root { get; } = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "AdminCustomInstall.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
