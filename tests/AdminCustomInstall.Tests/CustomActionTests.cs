/*
 * Runs both custom actions. Install runs in-process on a Session whose log is a StringWriter, and
 * a timer cancels its wizard. Remove runs in a child mono process through the msiexec host, and
 * the test checks that process's output and exit code.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AdminCustomInstallWixLib;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace AdminCustomInstall.Tests
{
    public class CustomActionTests
    {
        [Fact]
        public void InstallShowsTheWizardAndFailsWhenTheUserCancels()
        {
            var log = new StringWriter();
            // Fires after one second and then every half second, since the wizard may not be
            // visible yet; the click goes through BeginInvoke because timer callbacks run on a
            // pool thread, not the UI thread.
            using var cancel = new System.Threading.Timer(_ =>
            {
                FrmMain main = Application.OpenForms.OfType<FrmMain>().FirstOrDefault(f => f.Visible);
                main?.BeginInvoke((MethodInvoker)(() => ((Button)main.NavigateCancel).PerformClick()));
            }, null, 1000, 500);

            ActionResult result = CustomActions.Install(new Session(new Dictionary<string, string> { ["APPDIR"] = "/opt/app" }, log));

            Assert.Equal(ActionResult.Failure, result);
            Assert.Contains("Custom Action::FrmMain() rootPath=/opt/app", log.ToString());
            Assert.Contains("Custom Action::ReturnCode=Cancel", log.ToString());
        }

        [Fact]
        public void RemoveRunsThroughTheInstallerHost()
        {
            string msiexec = Path.Combine(TestPaths.Root, "stubs/msiexec/bin/Debug/net48/msiexec.exe");
            var start = new ProcessStartInfo("mono", $"\"{msiexec}\" \"{typeof(CustomActions).Assembly.Location}\" Remove APPDIR=/opt/app")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using Process process = Process.Start(start);
            // Output is read to the end before WaitForExit so the child cannot stall on a full
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("Custom Action::Remove() rootPath=/opt/app", output);
            Assert.Contains("ActionResult=Success", output);
            Assert.Equal(0, process.ExitCode);
        }
    }
}
