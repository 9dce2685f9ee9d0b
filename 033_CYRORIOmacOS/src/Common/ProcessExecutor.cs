/*
 * Runs an external command with redirected standard streams and returns its standard output as one
 * string. Start clears the buffers, starts the process and collects output and error lines
 * asynchronously into StdOut and StdErr. It then blocks until the process exits or until
 * WaitForExitMs passes, which is 600000 ms (ten minutes) by default. In every case the finally
 * block stops the readers and kills and closes the process. Exceptions are only logged, so callers
 * get the captured output, possibly partial or empty, and never an exception.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace CYRORIO.macOS.Common
{
    public class ProcessExecutor : CYRORIO.Root.Common
    {
        public ProcessExecutor(CYRORIO.Root.Common parent): base(parent)
        {
        }
        public Process Process { get; set; }
        public string Command { get; set; } = string.Empty;
        public string Arguments { get; set; } = string.Empty;
        public int WaitForExitMs { get; set; } = 600000;
        public StringBuilder StdOut { get; set; } = new StringBuilder();
        public StringBuilder StdErr { get; set; } = new StringBuilder();
        /// <summary>
        /// Called with the whole line for every stdout line containing '%', on the event's
        /// thread-pool thread, not the caller's.
        /// </summary>
        public Action<string> NewPercent { get; set; }
        public bool OnDebugOutsLog { get; set; }
        public string Start(string command, string arguments)
        {
            Command = command;
            Arguments = arguments;
            try
            {
                Information($"Start {Command} {Arguments} process ");
                StdOut.Clear();
                StdErr.Clear();
                Process = new Process();
                // UseShellExecute must be false for stream redirection in .NET. Standard input is
                // redirected so that WriteLine can feed the process.
                Process.StartInfo = new ProcessStartInfo()
                {
                    FileName = Command,
                    Arguments = Arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                };
                // Output events arrive on a thread-pool thread while Start is blocked waiting. A
                // null Data marks the end of the stream and is ignored.
                Process.OutputDataReceived += (sender, arg) =>
                {
                    if (arg != null && arg.Data != null)
                    {
                        StdOut.AppendLine(arg.Data);
                        if (OnDebugOutsLog)
                        {
                            Information("STD: " + arg.Data);
                        }
                        if (arg.Data.Contains("%", StringComparison.InvariantCultureIgnoreCase))
                        {
                            NewPercent?.Invoke(arg.Data);
                        }
                    }
                };
                Process.ErrorDataReceived += (sender, arg) =>
                {
                    if (arg != null && arg.Data != null)
                    {
                        StdErr.AppendLine(arg.Data);
                        if (OnDebugOutsLog)
                        {
                            Information("ERR: " + arg.Data);
                        }
                    }
                };
                var res = Process.Start();

                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
                Information($"WaitForExit({WaitForExitMs})  {Command} {Arguments} Process.Start() result == {res} ");
                // On timeout wfe is false, and the output gathered so far is returned after the
                // finally block kills the child.
                var wfe = Process.WaitForExit(WaitForExitMs);
                // The timed wait doesn't wait for the output readers; the untimed one, after exit, does.
                if (wfe) Process.WaitForExit();
                Information($"Exit {Command} {Arguments} thread with STDOUT length {StdOut.Length} and STDERR length {StdErr.Length}  Process.WaitForExit(WaitForExitMs) == {wfe}");
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            finally
            {
                try
                {
                     Process?.CancelOutputRead();
                     Process?.CancelErrorRead();
                }
                catch (Exception ex)
                {
                    Error("Process Cancel Output/Error Read exception", ex);
                }
                try
                {
                    // This runs even after a normal exit, and a failure here is only logged as a
                    // warning.
                    Process?.Kill();
                }
                catch(Exception ex)
                {
                    Information("Warning: Process Kill() exception: "+ex?.Message);
                }
                try
                {
                    Process?.Close();
                }
                catch(Exception ex)
                {
                    Information("Warning: Process Close() exception: "+ex?.Message);
                }
            }
            return StdOut.ToString();
        }
        /// <summary>
        /// Start blocks until the process ends and then closes it. This method can therefore reach
        /// the process's standard input only from another thread while Start is still waiting.
        /// </summary>
        public void WriteLine(string input)
        {
            Process?.StandardInput.Flush();
            Process?.StandardInput.WriteLine(input);
        }
    }
}
