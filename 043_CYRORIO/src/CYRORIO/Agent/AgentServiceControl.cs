/*
 * Runs the agent as a Topshelf service. Start logs the version, takes the named instance lock
 * (failing the start if it cannot), resolves IAgentService from the service provider and runs the
 * agent on a background task with the proxy settings and optional plugin filter. Stop resolves the
 * same service if needed, stops it and releases the lock. The resolved service lives in one field
 * that Start, Stop and the background task all use, and Init fills it at most once.
 */
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Services;
using System;
using System.Threading.Tasks;
using Topshelf;

namespace CYRORIO.Agent {
    public class AgentServiceControl : ServiceControl {
        /// <summary>The instance whose lock file the tray launcher watches.</summary>
        private const string InstanceName = "default";

        private readonly IServiceProvider _serviceProvider;

        private readonly ProxyConfig _proxyConfig;

        private readonly string _pluginFilterName;

        /// <summary>
        /// Null until Init resolves it; Start, Stop and the background OnStart task all use this
        /// field.
        /// </summary>
        private IAgentService _agentService;

        public AgentServiceControl(IServiceProvider serviceProvider, ProxyConfig proxyConfig, string pluginFilterName) {
            _serviceProvider = serviceProvider;
            _proxyConfig = proxyConfig;
            _pluginFilterName = pluginFilterName;
        }

        /// <summary>
        /// Returns once the service is resolved; the agent itself starts on a background task. Another agent holding
        /// the instance lock fails the start.
        /// </summary>
        public bool Start(HostControl hostControl) {
            Serilog.Log.Information($"Agent version: {AppHelper.GetCyrorioAgentAssemblyVersion()}");
            // The lock is taken before anything else, so a second agent leaves without resolving
            // or touching the service.
            if (!GlobalLocker.Lock(InstanceName, Serilog.Log.Logger)) {
                return false;
            }
            if (!string.IsNullOrEmpty(_pluginFilterName)) {
                Serilog.Log.Information("Plugin filter configured: " + _pluginFilterName);
            }
            
            try {
                Init();

                // Start returns true without waiting; an exception from the agent's own Start is
                // handled inside OnStart, so Topshelf still sees a successful start.
                Task.Run(OnStart);

                return true;
            }
            catch (Exception ex) {
                Serilog.Log.Error(ex, "OnStart:");

                // If Init threw, _agentService may still be null, hence the check, and any error
                // from Stop is swallowed so the original failure stays the one logged.
                try {
                    if (_agentService != null) {
                        _agentService.Stop();
                    }
                }
                catch { }
            }

            return false;
        }

        public bool Stop(HostControl hostControl) {
            Serilog.Log.Information("Stopping service");

            try {
                // Init is repeated because Stop can run after a Start that returned before the
                // service was resolved.
                Init();
                _agentService.Stop();
            }
            catch (Exception ex) {
                Serilog.Log.Error(ex, "OnStop:");
            }
            finally {
                // Runs in finally so the lock is freed even when stopping the agent throws; Stop
                // always reports success.
                GlobalLocker.UnLock(InstanceName);
                Serilog.Log.Information("Service stopped");
            }

            return true;
        }

        private void Init() {
            if (_agentService == null) {
                _agentService = (IAgentService)_serviceProvider.GetService(typeof(IAgentService));
            }
        }


        /// <summary>
        /// Runs on the thread pool; on failure it logs and then tries to stop the partly started
        /// agent, ignoring any error from that Stop.
        /// </summary>
        private void OnStart() {
            try {
                _agentService.Start(_proxyConfig, _pluginFilterName);
            }
            catch (Exception ex) {
                Serilog.Log.Error(ex, "OnStart:");

                try {
                    if (_agentService != null) {
                        _agentService.Stop();
                    }
                }
                catch { }
            }
        }
    }
}
