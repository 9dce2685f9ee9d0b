using System.Runtime.Versioning;

namespace CYRORIO.Utils.Platform.Windows
{
    /// <summary>Windows service control by service name.</summary>
    [SupportedOSPlatform("windows")]
    public static class ServiceController
    {
        public static ServiceControllerStatus GetStatus(string name)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            return (ServiceControllerStatus)service.Status;
        }

        public static void StopService(string name)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            service.Stop();
        }

        public static void WaitForStatus(string name, ServiceControllerStatus status, TimeSpan timeout)
        {
            using var service = new System.ServiceProcess.ServiceController(name);
            service.WaitForStatus((System.ServiceProcess.ServiceControllerStatus)status, timeout);
        }
    }
}
