using System.ComponentModel;
using System.Diagnostics;
using CYRORIO.Agent.Common.Models;

namespace CYRORIO.TrayApp.Utils
{
    /// <summary>Runs this program again elevated ("runas") with a switch App.RunApplicationCode handles, and waits for it.</summary>
    public static class ElevatedRestart
    {
        private const int ErrorCancelled = 1223;

        public static bool StartService() => Run("/startservice");

        public static bool StopService() => Run("/stopservice");

        public static bool SendDiagnosticLog(FeedbackConfig config) =>
            Run("/sendlog", config.Email ?? string.Empty, config.Text ?? string.Empty, config.SendToEmail.ToString(), config.SendToSupport.ToString());

        /// <returns>true when the elevated run exited with 0; false when it failed or the user declined the UAC prompt.</returns>
        private static bool Run(params string[] arguments)
        {
            var info = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden };
            foreach (var argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }
            try
            {
                using var process = Process.Start(info);
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
            {
                return false;
            }
        }
    }
}
