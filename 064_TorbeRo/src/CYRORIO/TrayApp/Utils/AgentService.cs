using CYRORIO.Agent.Constants;
using CYRORIO.Utils.Platform.Windows;

namespace CYRORIO.TrayApp.Utils
{
    /// <summary>The agent's Windows service: polls its status every few seconds and raises an event when it changes.</summary>
    public class AgentService
    {
        private const int PollMilliseconds = 3000;
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds(60);
        private readonly object _lock = new();
        private readonly Timer _timer;
        private bool _hasSavedStatus;
        private ServiceControllerStatus? _savedStatus;

        public static AgentService Instance { get; } = new();

        public event EventHandler Started;
        public event EventHandler Stopped;
        public event EventHandler Stopping;
        public event EventHandler Starting;
        public event EventHandler NotInstalled;

        private AgentService()
        {
            _timer = new Timer(_ => CheckStatus(), null, PollMilliseconds, PollMilliseconds);
        }

        private static string ServiceName => AgentConstants.GetCyrorioAgentServiceName();

        /// <summary>Null when the service is not installed.</summary>
        public static ServiceControllerStatus? GetServiceStatus()
        {
            try
            {
                return ServiceController.GetStatus(ServiceName);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public void StartService()
        {
            using var service = new System.ServiceProcess.ServiceController(ServiceName);
            service.Start();
            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, WaitTimeout);
        }

        public void StopService()
        {
            ServiceController.StopService(ServiceName);
            ServiceController.WaitForStatus(ServiceName, ServiceControllerStatus.Stopped, WaitTimeout);
        }

        /// <summary>Pauses the polling (until <see cref="ForceCheckStatus"/>).</summary>
        public void StopTimer() => _timer.Change(Timeout.Infinite, Timeout.Infinite);

        /// <summary>Checks the status now and resumes the polling.</summary>
        public void ForceCheckStatus() => _timer.Change(0, PollMilliseconds);

        /// <summary>Forgets the last status, so the next check raises its event even if the status is unchanged.</summary>
        public void ClearSavedStatus()
        {
            lock (_lock)
            {
                _hasSavedStatus = false;
            }
        }

        private void CheckStatus()
        {
            var status = GetServiceStatus();
            lock (_lock)
            {
                if (_hasSavedStatus && _savedStatus == status)
                {
                    return;
                }
                _hasSavedStatus = true;
                _savedStatus = status;
            }

            var handler = status switch
            {
                null => NotInstalled,
                ServiceControllerStatus.Running => Started,
                ServiceControllerStatus.Stopped => Stopped,
                ServiceControllerStatus.StartPending => Starting,
                ServiceControllerStatus.StopPending => Stopping,
                _ => null,
            };
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
