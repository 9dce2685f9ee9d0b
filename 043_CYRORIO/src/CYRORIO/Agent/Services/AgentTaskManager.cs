/*
 * Keeps a thread-safe registry of agent tasks keyed by task Guid, where each entry pairs the
 * task's descriptor with an optional cancellation source. Callers register a task when it starts
 * and unregister it when it ends, and lookups and cancellation read the same dictionary. Tasks can
 * also be handled as a group by their custom Guid, which the methods find by scanning every entry.
 * Cancelling signals the stored token source and then removes the entry.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Models;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services
{
    public sealed class AgentTaskManager : IAgentTaskManager
    {
        private readonly Microsoft.Extensions.Logging.ILogger<AgentTaskManager> _log;

        /// <summary>
        /// Item1 is the descriptor. Item2 is the token source, which may be null, and then the task
        /// cannot be cancelled here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Tuple<AgentTaskDescriptor, CancellationTokenSource>> _descriptors = new();

        public AgentTaskManager(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
        {
            _log = loggerFactory?.CreateLogger<AgentTaskManager>();
        }

        public bool Register(AgentTaskDescriptor descriptor, CancellationTokenSource cts = null)
        {
            _log.Debug($"Thread for task {descriptor.AgentTaskGuid} has been started...");
            // TryAdd returns false when the task Guid is already registered and keeps the existing
            // entry. The debug line is logged in either case.
            return _descriptors.TryAdd(descriptor.AgentTaskGuid, new Tuple<AgentTaskDescriptor, CancellationTokenSource>(descriptor, cts));
        }

        public bool Unregister(Guid agentTaskGuid)
        {
            _log.Debug($"Thread for task {agentTaskGuid} is unregistered...");
            return _descriptors.TryRemove(agentTaskGuid, out _);
        }

        public bool UnregisterByCustomGuid(Guid agentCustomGuid)
        {
            _log.Debug($"Thread for task {agentCustomGuid} is unregistered...");
            bool unregistered = false;
            // Takes a snapshot of the matching entries first, then removes each one by its task
            // Guid. Returns true if at least one entry matched.
            foreach (var kvp in _descriptors.Where(k => k.Value.Item1.AgentCustomGuid == agentCustomGuid).ToArray())
            {
                Unregister(kvp.Key);
                unregistered = true;
            }
            return unregistered;
        }

        public AgentTaskDescriptor GetDescriptor(Guid agentTaskGuid)
        {
            _descriptors.TryGetValue(agentTaskGuid, out var outDescriptor);
            // Returns null when the Guid is not registered.
            return outDescriptor?.Item1;
        }

        public AgentTaskDescriptor[] GetDescriptorsByCustomGuid(Guid agentCustomGuid)
        {
            return _descriptors.Where(kvp => kvp.Value.Item1.AgentCustomGuid == agentCustomGuid).ToArray().Select(kvp => kvp.Value.Item1).ToArray();
        }

        /// <summary>
        /// Gets all maintained descriptors
        /// </summary>
        public AgentTaskDescriptor[] GetDescriptors()
        {
            return this._descriptors.Values.Select(v => v.Item1).ToArray();
        }

        public bool Cancel(Guid agentTaskGuid)
        {
            _log.Debug($"Thread for task {agentTaskGuid} is aborted...");
            if (_descriptors.TryGetValue(agentTaskGuid, out var outDescriptor))
            {
                // An entry without a token source stays registered, and the call reports false.
                if (outDescriptor.Item2== null)
                    return false;

                outDescriptor.Item2.Cancel();
                Unregister(agentTaskGuid);
                return true;
            }
            return false;
        }

        public bool CancelByCustomGuid(Guid agentCustomGuid)
        {
            _log.Debug($"Thread for task {agentCustomGuid} is aborted...");
            bool canceled = false;
            foreach (var kvp in _descriptors.Where(k => k.Value.Item1.AgentCustomGuid == agentCustomGuid).ToArray())
            {
                if (kvp.Value.Item2 != null)
                {
                    kvp.Value.Item2.Cancel();
                    canceled = true;
                }
            }

            //Unregister by agentCustomGuid if canceled.
            if (canceled)
                UnregisterByCustomGuid(agentCustomGuid);

            return canceled;
        }
    }
}
