/*
 * Stops, starts and waits on Windows services through ServiceController. Each public method opens
 * its own controller and refreshes it before reading status. WaitForStatusAsync then polls every
 * 250 ms until the expected status appears, honouring cancellation. Polling throws
 * TimeoutException once the timeout given to the constructor has elapsed.
 */
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace Cyrorio.Updater.Application;

/// <summary>
/// WasActive is true for any status other than Stopped, pending states included.
/// </summary>
internal sealed record ServiceSnapshot(string Name, bool WasActive);

[SupportedOSPlatform("windows")]
internal sealed class WindowsServiceManager(TimeSpan operationTimeout)
{
    private readonly TimeSpan _operationTimeout = operationTimeout;

    public ServiceSnapshot Capture(string serviceName)
    {
        using var service = new ServiceController(serviceName);
        service.Refresh();
        return new ServiceSnapshot(serviceName, service.Status != ServiceControllerStatus.Stopped);
    }

    public async Task StopAsync(string serviceName, CancellationToken cancellationToken)
    {
        using var service = new ServiceController(serviceName);
        service.Refresh();
        if (service.Status == ServiceControllerStatus.Stopped)
        {
            return;
        }

        // A service already stopping gets no second Stop call; the method only waits.
        if (service.Status != ServiceControllerStatus.StopPending)
        {
            service.Stop();
        }

        await WaitForStatusAsync(service, ServiceControllerStatus.Stopped, cancellationToken).ConfigureAwait(false);
    }

    public async Task StartAsync(string serviceName, CancellationToken cancellationToken)
    {
        using var service = new ServiceController(serviceName);
        service.Refresh();
        if (service.Status == ServiceControllerStatus.Running)
        {
            return;
        }

        // A service already starting is only waited on, not started again.
        if (service.Status != ServiceControllerStatus.StartPending)
        {
            service.Start();
        }

        await WaitForStatusAsync(service, ServiceControllerStatus.Running, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// No Start is issued here; this only waits for another party to bring the service to Running.
    /// </summary>
    public async Task EnsureRunningAsync(string serviceName, CancellationToken cancellationToken)
    {
        using var service = new ServiceController(serviceName);
        await WaitForStatusAsync(service, ServiceControllerStatus.Running, cancellationToken).ConfigureAwait(false);
    }

    private async Task WaitForStatusAsync(ServiceController service, ServiceControllerStatus expected, CancellationToken cancellationToken)
    {
        // The deadline is fixed once; for example, a 30-second timeout allows about 120 polls at
        // 250 ms.
        var deadline = DateTimeOffset.UtcNow + _operationTimeout;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            service.Refresh();
            if (service.Status == expected)
            {
                return;
            }

            if (DateTimeOffset.UtcNow >= deadline)
            {
                throw new TimeoutException($"Service '{service.ServiceName}' did not reach state '{expected}' within {_operationTimeout}.");
            }

            await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken).ConfigureAwait(false);
        }
    }
}
