/*
 * Keeps a snapshot of all installed services and one selected service whose status can be queried.
 * Refresh runs at construction and on every FindServiceByName call, so lookups see services
 * installed since. CurrentService must be set before the status checks are meaningful.
 */
using System.ServiceProcess;

namespace CYRORIO.Plugins.Extensions.ServicesExp;

public class ServicesHelper
{
    public ServiceController[] Services { get; set; }
    public ServiceController CurrentService { get; set; }

    public ServicesHelper()
    {
        Refresh();
    }

    /// <summary>
    ///     Refresh services list
    /// </summary>
    public void Refresh()
    {
        Services = ServiceController.GetServices();
    }

    /// <summary>
    /// Matches case-insensitively via ToLower, e.g. "wuauserv" finds "WuAuServ". If nothing
    /// matches, false is returned and the previous CurrentService is kept.
    /// </summary>
    public bool FindServiceByName(string serviceName)
    {
        Refresh();
        foreach (var service in Services!)
            if (service.ServiceName.ToLower() == serviceName.ToLower())
            {
                CurrentService = service;
                return true;
            }


        return false;
    }

    public bool? IsRunning()
    {
        // The lifted comparison turns a null CurrentService into false, so these methods return
        // false, never null.
        return CurrentService?.Status == ServiceControllerStatus.Running;
    }

    public bool? IsStopped()
    {
        return CurrentService?.Status == ServiceControllerStatus.Stopped;
    }

    public bool? IsStartPending()
    {
        return CurrentService?.Status == ServiceControllerStatus.StartPending;
    }

    public bool? IsStopPending()
    {
        return CurrentService?.Status == ServiceControllerStatus.StopPending;
    }

    public bool? IsContinuePending()
    {
        return CurrentService?.Status == ServiceControllerStatus.ContinuePending;
    }

    public bool? IsPausePending()
    {
        return CurrentService?.Status == ServiceControllerStatus.PausePending;
    }

    public bool? IsPaused()
    {
        return CurrentService?.Status == ServiceControllerStatus.Paused;
    }
}
