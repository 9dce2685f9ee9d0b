/*
 * Stops and removes the agent's Windows service, or reinstalls it with the tool shipped next to
 * the agent. ReinstallService runs that tool three times in a fixed order. ForceDeleteService
 * stops the service and deletes it with sc.exe. If the service's registry key remains, it deletes
 * the key and calls sc.exe again. GetServiceStatus supplies every status check, and it returns
 * null when the query fails.
 */
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Constants;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Platform.Windows;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CYRORIO.Agent
{
    public class ServiceRemover
    {
        private readonly ILogger so;
        public ServiceRemover(ILogger logger)
        {
            so = logger;
        }

        /// <summary>
        /// The tool path is the application base directory joined with the service name. The three
        /// runs happen in order, and each one waits for its process to exit before the next starts.
        /// If AppHelper.Run returns null, the wait is skipped and the next step runs anyway.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public void ReinstallService()
        {
            var InstallerTool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AgentConstants.GetCyrorioAgentServiceName());

            RunInstaller("-uninstall");
            RunInstaller("-reinstall");
            RunInstaller("install");

            void RunInstaller(string arguments)
            {
                so.Information($"RunInstaller {InstallerTool} {arguments}");
                var process = AppHelper.Run(InstallerTool, arguments, AppDomain.CurrentDomain.BaseDirectory, ProcessWindowStyle.Hidden, null);
                process?.WaitForExit();
            }
        }
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public bool ForceDeleteService()
        {

            var serviceName = AgentConstants.GetCyrorioAgentServiceName();
            var timeout = TimeSpan.FromMinutes(1);

            // A null status means the query threw, so the stop phase is skipped and deletion
            // starts at once.
            var orifanaProcess = GetServiceStatus();
            if (orifanaProcess.HasValue)
            {
                so.Information($"{nameof(ForceDeleteService)} {serviceName} is {orifanaProcess}");
                // A service that is still starting is given up to one minute to reach Running
                // before any stop is sent.
                if (orifanaProcess == ServiceControllerStatus.StartPending)
                {
                    ServiceController.WaitForStatus(serviceName, ServiceControllerStatus.Running, timeout);
                }

                // The status is read again because the wait above may have changed it.
                orifanaProcess = GetServiceStatus();
                if (orifanaProcess == ServiceControllerStatus.Running || orifanaProcess == ServiceControllerStatus.StopPending)
                {
                    so.Information($"Stop Orifana Service {serviceName}...");
                    ServiceController.StopService(serviceName);
                }

                // A failed or timed-out wait for Stopped is only logged, and deletion still goes
                // ahead.
                try
                {
                    ServiceController.WaitForStatus(serviceName, ServiceControllerStatus.Stopped, timeout);
                    so.Information($"Orifana Service {serviceName} is Stopped!!");
                }
                catch (Exception ex)
                {
                    so.Information($"ForceDeleteService Orifana Service {serviceName} Stop: {ex.GetMessage()}");
                }
            }

            so.Information($"{serviceName} Destroying...");
            RunInstaller();
            orifanaProcess = GetServiceStatus();
            // After sc.exe delete, a null status (the query threw) is logged as the service being
            // destroyed.
            if (!orifanaProcess.HasValue)
            {
                so.Information($"Orifana Service {serviceName} is Destroyed!!");
            }
            else
            {
                so.Information($"ForceDeleteService Orifana Destroying {serviceName} is {orifanaProcess}");
            }
            try
            {
                // The key is looked for under ControlSet001 only, and the name must match exactly.
                if (Registry.GetSubKeyNames(RegistryKey.LocalMachine, "SYSTEM\\ControlSet001\\Services").Any(s => s == serviceName))
                {

                    try
                    {
                        so.Information($"Registry Delete Orifana Service {serviceName}...");
                        // A failed key deletion is logged, and sc.exe delete still runs once more
                        // afterwards.
                        Registry.DeleteSubKeyTree(RegistryKey.LocalMachine, "SYSTEM\\ControlSet001\\Services", serviceName);
                        so.Information($"Registry Orifana Service {serviceName} Deleted!!");
                    }
                    catch (Exception ex)
                    {
                        so.Information($"ForceDeleteService Orifana Service {serviceName} Registry Delete: {ex.GetMessage()}");
                    }
                    ServiceRemover.RunInstaller();
                }
                // True is returned even if the service still exists. False comes only when the
                // registry lookup or the second sc.exe run throws.
                return true;
            }
            catch (Exception ex)
            {
                so.Information($"ForceDeleteService Orifana Service {serviceName} Registry Delete: {ex.GetMessage()}");
            }
            return false;
        }
        /// <summary>
        /// Any exception from the status query is logged and turned into null, so callers cannot
        /// tell a missing service from a failed query.
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        private ServiceControllerStatus? GetServiceStatus()
        {
            try
            {
                return ServiceController.GetStatus(AgentConstants.GetCyrorioAgentServiceName());
            }
            catch (Exception ex)
            {
                so.Error(ex, $"ForceDeleteService GetServiceStatus");
            }
            return null;
        }

        /// <summary>
        /// This runs sc.exe with no working directory and blocks until the process exits, if a
        /// process was started.
        /// </summary>
        internal static void RunInstaller()
        {
            var process = AppHelper.Run("sc.exe", $"delete {AgentConstants.GetCyrorioAgentServiceName()}", null, ProcessWindowStyle.Hidden, null);
            process?.WaitForExit();
        }
    }
}
