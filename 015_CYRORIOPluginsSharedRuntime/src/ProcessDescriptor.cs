using System;
using System.Diagnostics;

namespace CYRORIO.Plugins.Shared.Runtime
{
    /// <summary>
    /// Part of the System.Management.ManagementObject with properties from the native WIN32_Process class.
    /// </summary>
    public class ProcessDescriptor
    {
        #region Process handle.

        /// <summary>
        /// Unique identifier of the process that created this process. The Creation Process ID number is used as the Process ID in Windows NT and later. It identifies a process in the system and can be used even after the process terminates. Windows 95/98 reuse IDs immediately.
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// Unique identifier of the active process on the system. The Process ID is typically not persisted, because it is reused on Windows 95/98. The Creation Process ID number is used as the Process ID in Windows NT.
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// Short name of the file from which the process was started.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Status of the process. When this property is set to true, the process is responding as expected. If this property is set to false, the process appears to be not running. The value of this property will change continuously until the status stabilizes.
        /// </summary>
        public bool Responding { get; set; }

        #endregion Process handle.

        #region Process handle addition info.

        /// <summary>
        /// Start time of the process.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// ID of the session where the process is running.
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Name of the computer on which the process is executing. If the property value is NULL, the process is executing on the local computer.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Process path.
        /// </summary>
        public string MainModuleFileName { get; set; }

        /// <summary>
        /// Caption in the title bar of the process' main window, if the process has a main window.
        /// </summary>
        public string MainWindowTitle { get; set; }

        #endregion Process handle addition info.

        #region Memory info.

        /// <summary>
        /// Amount of the physical memory allocated for this process, in bytes.
        /// </summary>
        public long PhysicalMemoryUsage { get; set; }

        /// <summary>
        /// Amount of virtual address space the system has allocated for this process that cannot be shared with other processes, in bytes.
        /// </summary>
        public long VirtualMemorySize { get; set; }

        /// <summary>
        /// It corresponds to the PagedPoolUsage member of the ProcessMemoryCountersEx structure that is returned by the GetProcessMemoryInfo function, in bytes. This value is not supported on Windows Server 2003 R2, Windows Server 2003 with SP1, Windows Server 2003 with SP2, Windows XP with SP2, and Windows XP with SP1.
        /// Use ProcessInformation.PagedSystemMemorySize64.
        /// </summary>
        public long PagedSystemMemorySize { get; set; }

        /// <summary>
        /// Amount of memory that the associated process has written to disk in the paging file(s), in bytes.
        /// </summary>
        public long PagedMemorySize { get; set; }

        /// <summary>
        /// It corresponds to the NonpagedPoolUsage member of the ProcessMemoryCountersEx structure that is returned by the GetProcessMemoryInfo function, in bytes. This value is not supported on Windows Server 2003 R2, Windows Server 2003 with SP1, Windows Server 2003 with SP2, Windows XP with SP2, and Windows XP with SP1.
        /// Use ProcessInformation.NonpagedSystemMemorySize64.
        /// </summary>
        public long NonpagedMemorySize { get; set; }

        /// <summary>
        /// Maximum amount of virtual memory allocated for this process, in bytes.
        /// </summary>
        public long PeakVirtualMemoryUsage { get; set; }

        /// <summary>
        /// Maximum amount of pageable memory allocated for this process, in bytes.
        /// </summary>
        public long PeakPpagedMemoryUsage { get; set; }

        /// <summary>
        /// Maximum amount of memory allocated for this process, in bytes.
        /// </summary>
        public long PeakPhysicalMemoryUsage { get; set; }

        /// <summary>
        /// Base address of the main module of the process.
        /// </summary>
        public string BaseAddress { get; set; }

        #endregion Memory info.

        #region Processor info.

        /// <summary>
        /// Base priority of the process.
        /// </summary>
        public int BasePriority { get; set; }

        /// <summary>
        /// Scheduling priority of the process within an operating system priority class. This member can be one of the following values:
        /// Value Meaning
        /// AboveNormal Specifies a process that has priority above Normal.
        /// BelowNormal Specifies a process that has priority above Idle but below Normal.
        /// High Specifies a process that performs time-critical tasks that must be executed immediately. The threads of the process preempt the threads of normal or idle priority class processes. An example is the Task List, which must respond quickly when called by the user, regardless of the load on the operating system. Use extreme care when using the high-priority class, because a high-priority class application can use nearly all available CPU time.
        /// Idle Specifies a process whose threads run only when the system is idle. The threads of the process are preempted by the threads on any higher priority class process. A screen saver is an example of this type of process.
        /// Normal Specifies a process with no special scheduling needs.
        /// RealTime Specifies the highest priority. This value should not be used for normal applications. RealTime-priority processes use the CPU instead of background activities, and delay critical disk functions, for example.
        /// </summary>
        public string PriorityClass { get; set; }

        /// <summary>
        /// Amount of user time for the process, in time units.
        /// </summary>
        public long UserProcessorTime { get; set; }

        /// <summary>
        /// Amount of privileged (or kernel) time for the process, in time units.
        /// </summary>
        public long PrivilegedProcessorTime { get; set; }

        /// <summary>
        /// Total processor time, in 100-nanosecond units. Time is counted once for each processor. For example, in a one-second period, if one thread is running at 30 percent and another thread is running at 45 percent on a multiprocessor system, the total processor time is 75 percent.
        /// </summary>
        public long TotalProcessorTime { get; set; }

        #endregion Processor info.

        #region Custom properties.

        /// <summary>
        /// Total time spent on CPU.
        /// </summary>
        public double CPUUsagePercent { get; set; }

        #endregion Custom properties.

        /// <summary>
        /// Name of the executable file name.
        /// Used for diplay purposes.
        /// </summary>
        public string FileName { get; set; }
    }
}
