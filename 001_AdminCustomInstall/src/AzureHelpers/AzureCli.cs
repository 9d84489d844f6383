using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace AdminCustomInstall.AzureHelpers;

internal class AzureCli
{
    /// <summary>
    /// Runs the command through cmd.exe /c, so the text gets shell parsing; output is captured and
    /// no window is shown.
    /// </summary>
    public static (bool result, string stdOutput, string stdError) RunAzCliCommand(string azCommand)
    {
        ProcessStartInfo start = new()
        {
            FileName = "cmd.exe",
            Arguments = "/c " + azCommand,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        string stdOutput = "";
        string stdError = "";

        using Process process = Process.Start(start);
        // Process.Start returns null when no new process was started, so nothing can be read.
        if (process == null)
        {
            return (false, stdOutput, stdError);
        }

        // Standard error is read beside standard output, so a child that fills the error pipe
        // before it closes its output does not wait on a reader that never comes.
        Task<string> errorText = process.StandardError.ReadToEndAsync();
        using (StreamReader reader = process.StandardOutput)
        {
            stdOutput = reader.ReadToEnd();
        }

        using (StreamReader reader = process.StandardError)
        {
            stdError = errorText.Result;
        }

        process.WaitForExit();
        return (process.ExitCode == 0, stdOutput, stdError);
    }
}
