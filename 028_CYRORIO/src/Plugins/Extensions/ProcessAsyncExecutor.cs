using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Plugins.Extensions.ProcessAsyncExecutor
{
    public static class ProcessAsyncExecutor
    {
        /// <summary>
        /// Starts the file, forwards its output lines, and returns its exit code; the process is killed
        /// when the timeout passes (TimeoutException) or the token is cancelled.
        /// </summary>
        public static async Task<int> RunAsyncWithTimeout(string file, string arguments, IProgress<string> stdout, IProgress<string> stderr, TimeSpan timeout, CancellationToken ct)
        {
            using var process = new Process { StartInfo = new ProcessStartInfo(file, arguments ?? string.Empty) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true } };
            process.OutputDataReceived += (_, e) => { if (e.Data != null) stdout?.Report(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) stderr?.Report(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(timeout);
            try
            {
                await process.WaitForExitAsync(limit.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                if (ct.IsCancellationRequested)
                    throw;
                throw new TimeoutException($"{file} did not finish within {timeout}");
            }
            return process.ExitCode;
        }
    }
}
