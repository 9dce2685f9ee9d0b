/*
 * Turns two samples of the Windows "Process" performance counter category into per-process CPU and
 * memory percentages. The constructor stores a baseline sample, and each GetProcessesInfo call
 * measures against the stored sample and then replaces it, so figures cover the interval since the
 * previous call. Raw samples zip four counters by position and join live processes by ID for start
 * times, with the _Total and Idle instances taken out of the list.
 */
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugins.Extensions.MemoryExp;
using CYRORIO.Root;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace CYRORIO.Plugins.Shared.Runtime
{
    public class ProcessesMonitor
    {
        private readonly PerformanceCounterCategory _processPerformanceCounterCategory = new PerformanceCounterCategory("Process");
        /// <summary>
        /// Last sample taken, by the constructor or the previous GetProcessesInfo call; every delta
        /// is measured against it.
        /// </summary>
        private (IReadOnlyCollection<RawProcessInfo> Processes, RawProcessInfo Total, RawProcessInfo Idle)? _previousSample;

        public ProcessesMonitor()
        {
            // Baseline, so the first GetProcessesInfo call already has something to subtract from.
            _previousSample = GetRawProcessesInfoWithRetry();
        }

        public IReadOnlyCollection<ProcessRuntimeInfoEx> GetProcessesInfo()
        {
            var currentSample = GetRawProcessesInfoWithRetry();
            var globalMemory = PsApiWrapper.GetPerformanceInfo();

            // Busy time of the interval, summed from each process's counter delta; a process
            // absent from the previous sample has no match, so its whole accumulated time counts.
            var processorTimeTotal = currentSample.Processes
                .GroupJoin(
                    _previousSample!.Value.Processes,
                    x => x.ProcessId,
                    x => x.ProcessId,
                    (currentSample, previousSample) => currentSample.TotalProcessorTime - (previousSample.SingleOrDefault()?.TotalProcessorTime ?? 0))
                .Sum();

            // Idle is kept out of Processes, so its delta is added separately to complete the
            // interval.
            var idleTimeTotal = currentSample.Idle.TotalProcessorTime - _previousSample!.Value.Idle.TotalProcessorTime;

            var allTimeTotal = processorTimeTotal + idleTimeTotal;
            // One percent of the interval: busy 300 plus idle 700 ticks gives 1000, so 10 ticks
            // per percent and a total CPU of 30.
            var percentDeltaProcessTimeTotal = allTimeTotal / 100.0d;

            // One percent of the _Total instance's private working set, the divisor for each
            // process's memory share.
            var percentTotalTotalPhysicalMemoryUsage = currentSample.Total.PhysicalMemoryUsage / 100.0d;

            var totalCpuUsagePercent = percentDeltaProcessTimeTotal > 0 ? processorTimeTotal / percentDeltaProcessTimeTotal : 0.0d;

            // One entry per process, then a synthetic "Total" entry with ProcessId -1 whose memory
            // comes from PsApiWrapper, its used bytes divided by 1024.
            var info = currentSample.Processes
                .GroupJoin(
                    _previousSample!.Value.Processes,
                    x => x.ProcessId,
                    x => x.ProcessId,
                    (currentSample, previousSample) =>
                    {
                        var previousTotalProcessorTime = previousSample.SingleOrDefault()?.TotalProcessorTime ?? 0;
                        var processTimeDelta = currentSample.TotalProcessorTime - previousTotalProcessorTime;
                        // A zero-length interval yields 0 instead of dividing by zero; at 10 ticks
                        // per percent a delta of 150 gives 15.
                        var percentDeltaProcessTime = percentDeltaProcessTimeTotal > 0 ? processTimeDelta / percentDeltaProcessTimeTotal : 0.0d;
                        var percentCurrentTotalPhysicalMemoryUsage = percentTotalTotalPhysicalMemoryUsage > 0 ? currentSample.PhysicalMemoryUsage / percentTotalTotalPhysicalMemoryUsage : 0.0d;

                        // Percentages are rounded and capped at 100; TotalProcessorTime holds the
                        // interval delta, not the cumulative counter.
                        return new ProcessRuntimeInfoEx
                        {
                            CPUUsagePercent = Math.Min(100.0d, (double)percentDeltaProcessTime.Round(2)),
                            Name = GetRidOfInstanceId(currentSample.Name),
                            ParentId = currentSample.ParentId,
                            PhysicalMemoryUsage = currentSample.PhysicalMemoryUsage,
                            ProcessId = currentSample.ProcessId,
                            TotalProcessorTime = processTimeDelta,
                            MemoryUsagePercent = Math.Min(100.0d, (double)percentCurrentTotalPhysicalMemoryUsage.Round(2)),
                            StartTime = currentSample.StartTime,
                        };
                    })
                .Append(
                    new ProcessRuntimeInfoEx
                    {
                        CPUUsagePercent = Math.Min(100.0d, (double)totalCpuUsagePercent.Round(2)),
                        Name = "Total",
                        ParentId = 0,
                        PhysicalMemoryUsage = globalMemory.PhysicalUsedBytes / 1024,
                        ProcessId = -1,
                        TotalProcessorTime = processorTimeTotal,
                        MemoryUsagePercent = Math.Min(100.0d, (double)globalMemory.PhysicalUsedPercent.Round(2)),
                    })
                .ToList();

            // Replaced only after both joins, so both compare against the same previous sample.
            _previousSample = currentSample;

            return info;
        }

        /// <summary>
        /// Retries once after 100 ms on any exception; a second failure reaches the caller.
        /// </summary>
        private (IReadOnlyCollection<RawProcessInfo> Processes, RawProcessInfo Total, RawProcessInfo Idle) GetRawProcessesInfoWithRetry()
        {
            try
            {
                return GetRawProcessesInfo();
            }
            catch
            {
                // Probably a concurrency problem, retry once
                Thread.Sleep(100);
                return GetRawProcessesInfo();
            }
        }

        private (IReadOnlyCollection<RawProcessInfo> Processes, RawProcessInfo Total, RawProcessInfo Idle) GetRawProcessesInfo()
        {
            var processInstanceDataCollectionCollection = HandlePerformanceCountersInfrastructureException(() => _processPerformanceCounterCategory.ReadCategory());
            // Zips four counters by position, relying on each enumerating instances in the same
            // order; Zip stops at the shortest. Item1 = (ID Process, Creating Process ID), Item2 =
            // (% Processor Time, Working Set - Private).
            var combinedPerformanceCounters = processInstanceDataCollectionCollection["ID Process"]
                .Cast<DictionaryEntry>()
                .Zip(
                    processInstanceDataCollectionCollection["Creating Process ID"]
                        .Cast<DictionaryEntry>(),
                    (first, second) => ((InstanceData)first.Value, (InstanceData)second.Value))
                .Zip(
                    processInstanceDataCollectionCollection["% Processor Time"]
                        .Cast<DictionaryEntry>()
                        .Zip(
                            processInstanceDataCollectionCollection["Working Set - Private"]
                                .Cast<DictionaryEntry>(),
                            (first, second) => ((InstanceData)first.Value, (InstanceData)second.Value)),
                    (first, second) => (first, second));

            // Joins live processes by ID only to read start times; one that exited meanwhile finds
            // no match and gets a null start time.
            return combinedPerformanceCounters.GroupJoin(
                    Process.GetProcesses(),
                    x => (int)x.Item1.Item1.RawValue,
                    x => x.Id,
                    (pc, ps) => new RawProcessInfo
                    {
                        Name = pc.Item1.Item1.InstanceName,
                        ProcessId = (int)pc.Item1.Item1.RawValue,
                        ParentId = (int)pc.Item1.Item2.RawValue,
                        PhysicalMemoryUsage = pc.Item2.Item2.RawValue,
                        TotalProcessorTime = pc.Item2.Item1.RawValue,
                        StartTime = GetProcessStartTime(ps.SingleOrDefault()),
                    })
                .Aggregate((new List<RawProcessInfo>(), null as RawProcessInfo, null as RawProcessInfo), (agg, process) =>
                {
                    // PID 0 rows are not real processes: the one named _Total fills the Total
                    // slot, any other fills the Idle slot; every other row goes into the list.
                    if (process.ProcessId == 0)
                    {
                        if (process.Name == "_Total")
                        {
                            return (agg.Item1, process, agg.Item3);
                        }

                        return (agg.Item1, agg.Item2, process);
                    }

                    // The seed list is mutated in place and the same tuple is returned.
                    agg.Item1.Add(process);
                    return agg;
                });
        }

        /// <summary>
        /// Strips the "#N" suffix given to duplicate instance names, so "svchost#12" becomes
        /// "svchost"; null gives an empty string.
        /// </summary>
        private string GetRidOfInstanceId(string? instanceName)
        {
            return Regex.Replace(
                instanceName ?? string.Empty,
                "#\\d+$",
                string.Empty);
        }

        /// <summary>
        /// Rethrows Win32Exception and InvalidOperationException as
        /// CountersInitializationErrorException with the original as inner exception; other
        /// exceptions pass through.
        /// </summary>
        private static T HandlePerformanceCountersInfrastructureException<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException)
            {
                throw new CountersInitializationErrorException(
                    "Performance counter libraries might be corrupted. (see: https://docs.microsoft.com/en-us/troubleshoot/windows-server/performance/rebuild-performance-counter-library-values)",
                    e);
            }
        }

        /// <summary>
        /// Null for no match, PID 0, an exited process, access denied (native error 5) or
        /// InvalidOperationException; other Win32Exception codes propagate.
        /// </summary>
        private DateTime? GetProcessStartTime(Process? process)
        {
            try
            {
                if (process != null && process.Id != 0 && !process.HasExited)
                {
                    return process.StartTime;
                }
            }
            catch (Win32Exception e) when (e.NativeErrorCode == 5)
            {
                // Exception that means "Access is denied" on the closed process.
            }
            catch (InvalidOperationException)
            {
            }

            return null;
        }

        /// <summary>
        /// One counter instance from a single sample; TotalProcessorTime is the raw cumulative
        /// counter and PhysicalMemoryUsage the private working set.
        /// </summary>
        internal class RawProcessInfo
        {
            public int ParentId { get; set; }

            public int ProcessId { get; set; }

            public string? Name { get; set; }

            public long PhysicalMemoryUsage { get; set; }

            public long TotalProcessorTime { get; set; }

            public DateTime? StartTime { get; set; }
        }
    }
}
