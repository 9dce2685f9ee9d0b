/*
 * Runs an external command with redirected streams and returns what it wrote to standard output.
 * Start attaches handlers that append each output and error line to StdOut and StdErr on event
 * threads, then starts the process. It either waits up to WaitForExitMs for the process to exit
 * or, when a TerminateSignature is set, polls every 100 ms until that text has been seen
 * TerminateBySignatureCounter times or the same limit passes. Its finally block then stops the
 * reads and kills and closes the process, so WriteLine can feed input only while Start is still
 * waiting.
 */
using System.Diagnostics;
using System.Text;

namespace CYRORIO.macOS.Common
{
    // exec  command
    public class ProcessExecutorExt : Root.Common
    {
        public Process Process { get; set; }

        public bool TerminateSignatureModeOn { get; private set; }
        public bool TerminateBySignature { get; private set; }
        private string _TerminateSignature = string.Empty;
        /// <summary>
        /// A null or empty signature turns signature mode off; any other text turns it on.
        /// </summary>
        public string TerminateSignature { get => _TerminateSignature; set { _TerminateSignature = value; TerminateSignatureModeOn = !string.IsNullOrEmpty(_TerminateSignature); } }

        public int TimeOutMs { get; set; } = 60000;

        /// <summary>
        /// Time limit in milliseconds for both the exit wait and the signature wait.
        /// </summary>
        public int WaitForExitMs { get; set; } = 60000;

        public ProcessExecutorExt(Root.Common parent) : base(parent) { }

        public string Command { get; set; } = string.Empty;
        public string Arguments { get; set; } = string.Empty;

        public StringBuilder StdOut { get; set; } = new StringBuilder();
        public StringBuilder StdErr { get; set; } = new StringBuilder();

        /// <summary>
        /// How many times the signature must appear in one Start call; each call counts afresh.
        /// </summary>
        public int TerminateBySignatureCounter { get; set; } = 2;

        /// <summary>
        /// Exceptions are reported through Error instead of being thrown, so the caller gets
        /// whatever output arrived, which may be empty.
        /// </summary>
        public string Start(string command, string arguments)
        {
            Command = command;
            Arguments = arguments;
            try
            {
                Information($"Start {Command} {Arguments} process ");
                StdOut.Clear();
                StdErr.Clear();
                TerminateBySignature = false;
                // Example: with 2, the second output line containing the signature, ignoring case,
                // sets TerminateBySignature. A counter of 0 or less never reaches zero by
                // decrementing, so the wait then runs until the time limit.
                var signaturesLeft = TerminateBySignatureCounter;

                // Standard input is redirected so WriteLine can write to the running process.
                Process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = Command,
                        Arguments = Arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        RedirectStandardInput = true,
                    },
                };

                Process.OutputDataReceived += (object sender, DataReceivedEventArgs arg) =>
                {
                    if (arg?.Data != null)
                    {
                        StdOut.AppendLine(arg.Data);
                        if (TerminateSignatureModeOn)
                            if (arg.Data.Contains(TerminateSignature, StringComparison.InvariantCultureIgnoreCase))
                            {
                                signaturesLeft--;
                                if (signaturesLeft == 0)
                                    TerminateBySignature = true;
                            }
                    }
                };
                Process.ErrorDataReceived += (object sender, DataReceivedEventArgs arg) =>
                {
                    if (arg?.Data != null)
                    {
                        StdErr.AppendLine(arg.Data);
                    }
                };

                var result = Process.Start();

                // Asynchronous reads can only begin after Start; from then on the handlers run on
                // other threads while this method waits.
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
                if (TerminateSignatureModeOn)
                {
                    Information($"Signature wait from STDOUT:  {Command} {Arguments} Process.Start() result == {result} Terminate by Signature Mode == {TerminateSignatureModeOn}");
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    // The output handler sets TerminateBySignature, so this loop notices it at its
                    // next 100 ms check.
                    while (!(stopwatch.ElapsedMilliseconds >= WaitForExitMs || TerminateBySignature))
                    {
                        Sleep(100);
                    }
                    if (TerminateBySignature)
                        Information(Command + " " + Arguments + "  Signature found");
                    else
                        Information(Command + " " + Arguments + "  Signature waiting timeout");
                }
                else
                {
                    Information($"WaitForExit {Command} {Arguments} Process.Start() result == {result} ");
                    // WaitForExit returns false on timeout, and the process is then killed in the
                    // finally block.
                    var final = Process.WaitForExit(WaitForExitMs);
                    Information($"Exit {Command} {Arguments} thread with STDOUT length {StdOut.Length} and STDERR length {StdErr.Length}  Process.WaitForExit(WaitForExitMs) == {final}");
                }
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
                catch (Exception ex) { Error($"Process Cancel Output/Error Read exception", ex); }
                // Kill runs after a normal exit or a found signature as well, ending any process
                // still running; its failures are only logged as warnings.
                try { Process?.Kill(); } catch (Exception ex) { Information($"Warning: Process Kill() exception: {ex?.Message}"); }
                try { Process?.Close(); } catch (Exception ex) { Information($"Warning: Process Close() exception: {ex?.Message}"); }
            }

            // Returns the output collected up to cancellation, including after an exception.
            return StdOut.ToString();
        }

        public void WriteLine(string input)
        {
            Process?.StandardInput.Flush();
            Process?.StandardInput.WriteLine(input);
        }
    }
}
