using System.Diagnostics;
using System.IO;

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

        // Standard output is read to the end before standard error is read.
        using (StreamReader reader = process.StandardOutput)
        {
            stdOutput = reader.ReadToEnd();
        }

        using (StreamReader reader = process.StandardError)
        {
            stdError = reader.ReadToEnd();
        }

        process.WaitForExit();
        return (process.ExitCode == 0, stdOutput, stdError);
    }
}
