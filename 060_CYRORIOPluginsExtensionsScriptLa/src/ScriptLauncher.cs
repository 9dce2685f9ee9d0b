using System.Diagnostics;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.CommonDefines;

namespace CYRORIO.Plugins.Extensions.ScriptLauncher
{
    /// <summary>
    /// Runs a script synchronously with bash from a file in the scripts folder; stdout and stderr
    /// are kept for the caller. A script that can't be started is reported through
    /// JobErrorCallback.
    /// </summary>
    public class ScriptLauncher : CYRORIO.Root.Common
    {
        public string stdOut;
        public string stdErr;

        public ScriptLauncher(CYRORIO.Root.Common parent) : base(parent) { }

        public void Run(string script, Command command)
        {
            var file = Path.Combine(CommonPaths.ScriptsDir, Guid.NewGuid().ToString("N") + ".sh");
            try
            {
                Directory.CreateDirectory(CommonPaths.ScriptsDir);
                File.WriteAllText(file, script.Replace("\r\n", "\n"));
                var info = new ProcessStartInfo("bash") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                info.ArgumentList.Add(file);
                using var process = Process.Start(info);
                var err = process.StandardError.ReadToEndAsync();
                stdOut = process.StandardOutput.ReadToEnd();
                stdErr = err.Result;
                process.WaitForExit();
                Information($"Script exit code {process.ExitCode}");
            }
            catch (Exception ex)
            {
                Error(ex);
                stdErr = ex.Message;
                OnJobError(ex.Message, null, command);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
