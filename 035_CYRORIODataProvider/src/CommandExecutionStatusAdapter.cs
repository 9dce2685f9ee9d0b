/*
 * Pairs a command's status with the CancellationTokenSource that can stop it, so that cancellation
 * is requested only while the status is Running.
 */
namespace CYRORIO.DataProvider
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    public class CommandExecutionStatusAdapter
    {
        private readonly CommandExecutionStatus _status;
        private readonly CancellationTokenSource _tokenSource;

        public CommandExecutionStatusAdapter(CommandExecutionStatus status, CancellationTokenSource tokenSource)
        {
            this._tokenSource = tokenSource;
            this._status = status;
        }

        public CommandExecutionStatus Status => this._status;
        private readonly object _guard = new();

        public bool TryCancel()
        {
            lock (this._guard) {
                // Any state other than Running returns false without touching the token source.
                if (this.Status.State == CommandExecutionStatusState.Running) {
                    this._tokenSource.Cancel();
                    return true;
                } else {
                    return false;
                }
            }
        }
    }
}
