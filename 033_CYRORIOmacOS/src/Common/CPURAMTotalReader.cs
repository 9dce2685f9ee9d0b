/*
 * Works out machine-wide memory and CPU figures. Total RAM is read once from HardwareReader's
 * physical_memory text, and usage is the sum of the per-process %CPU and %MEM columns that
 * ProcessesReader collects. Refresh runs both reads under a static lock, so refreshes from all
 * instances run one at a time, and each read also holds its own instance lock. Errors are logged
 * rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CYRORIO.macOS.Common
{
    public class CPURAMTotalReader : CYRORIO.Root.Common
    {
        public CPURAMTotalReader(CYRORIO.Root.Common parent) : base(parent)
        {
        }
        public CPURAMTotalReader Refresh()
        {
            lock (_RefreshLocker)
            {
                ReadTotalMemoryBytes();
                ReadCPUandMemoryUsage();
                return this;
            }
        }

        private long _TotalMemoryBytes;
        public long TotalMemoryBytes
        {
            get
            {
                // A zero total means it has not been read yet, so a failed read is retried on the
                // next access. The method repeats this check under its lock, so concurrent first
                // reads query the hardware only once.
                if (_TotalMemoryBytes == 0)
                {
                    ReadTotalMemoryBytes();
                }
                return _TotalMemoryBytes;
            }
        }

        public long MemoryUsageBytes { get; private set; }

        public double MemoryUsagePercent { get; private set; }

        public double CPUUsagePercent { get; private set; }

        public ProcessDescriptor[] Processes { get; private set; }

        public ProcessesReader ProcessesReader { get; set; }

        object _ReadTotalMemoryBytesLocker = new object();
        public long ReadTotalMemoryBytes()
        {
            lock (_ReadTotalMemoryBytesLocker)
            {
                if (_TotalMemoryBytes == 0)
                {
                    try
                    {
                        Information($"Total RAM read ");
                        var hw = new HardwareReader(this).Read();
                        if (hw != null && hw.Length > 0)
                        {
                            // To.Long strips G and B, so '16 GB' gives 16, and 16 × 1000 × 1000 ×
                            // 1024 = 16,384,000,000 bytes.
                            _TotalMemoryBytes = new CYRORIO.macOS.Tools.To().Long(hw[0].physical_memory) * 1000L * 1000L * 1024L;
                            Information($"Total RAM from read done. Physical memory: {hw[0].physical_memory}  Total memory bytes: {_TotalMemoryBytes}");
                        }
                        else
                        {
                            Information($"Total RAM read error");
                        }
                    }
                    catch(Exception ex)
                    {
                        Error(ex);
                    }
                }
                return _TotalMemoryBytes;
            }
        }

        object _ReadCPUandMemoryUsageLocker = new object();

        public void ReadCPUandMemoryUsage()
        {
            lock (_ReadCPUandMemoryUsageLocker)
            {
                try
                {
                    ProcessesReader = new ProcessesReader(this);
                    var dd = ProcessesReader.Read();
                    // With no rows, Processes and all usage properties keep their last values.
                    if (dd.Length == 0)
                    {
                        return;
                    }

                    Processes = dd;
                    double RAMperc = 0;
                    double CPUperc = 0;
                    foreach (var pd in Processes)
                    {
                        double cpu_rd = new CYRORIO.macOS.Tools.To().Double(pd.CPUUsage);
                        double ram_rd = new CYRORIO.macOS.Tools.To().Double(pd.RAMUsage);
                        CPUperc += cpu_rd;
                        RAMperc += ram_rd;
                    }

                    if (Environment.ProcessorCount > 0)
                    {
                        // Dividing by the logical processor count scales the summed %CPU. For
                        // example, a sum of 250 on 8 processors gives 31.25.
                        CPUUsagePercent = Math.Round(CPUperc / Environment.ProcessorCount, 2);
                    }
                    MemoryUsagePercent = Math.Round(RAMperc, 2);
                    // The clamp affects only the reported percent; MemoryUsageBytes below uses the
                    // unclamped sum.
                    if (MemoryUsagePercent > 100)
                    {
                        MemoryUsagePercent = 100;
                    }
                    foreach (var pd in Processes)
                    {
                        try
                        {
                            // Each row's CPUUsage text is rewritten to the same per-processor
                            // figure, so '50.0' on 8 processors becomes '6.25'. CPUUsageRaw keeps
                            // the original ps value.
                            double val = Math.Round(new CYRORIO.macOS.Tools.To().Double(pd.CPUUsage)/Environment.ProcessorCount, 2);
                            pd.CPUUsage = val.ToString();
                        }
                        catch { }
                    }
                    if (RAMperc > 0)
                    {
                        // The integer division by 100 happens first: 16,384,000,000 gives
                        // 163,840,000 per percent, and × 42.5 that is 6,963,200,000 bytes. Reading
                        // TotalMemoryBytes here may itself trigger the hardware read.
                        MemoryUsageBytes = (long)((TotalMemoryBytes / 100L) * RAMperc);
                    }
                }
                catch(Exception ex)
                {
                    Error(ex);
                }
            }
        }

        public static object _RefreshLocker = new();
    }

}
