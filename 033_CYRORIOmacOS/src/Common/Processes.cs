/*
 * Builds a per-process snapshot from 'ps aux'. Each line has its whitespace runs collapsed to
 * single spaces and is split on spaces, and fields are taken by position: PID from column 1, %CPU
 * from 2, %MEM from 3 and the command from 10. The header line and lines with fewer than 11
 * fields, such as a trailing empty line, are skipped. A failure on one line is logged and does not
 * stop the rest. CPURAMTotalReader sums these rows.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYRORIO.macOS.Common
{
    public class ProcessDescriptor
    {
        public string PID { get; set; } = string.Empty;
        public string CPUUsage { get; set; } = string.Empty;
        public string RAMUsage { get; set; } = string.Empty;
        public double CPUUsageRaw { get; set; }
        public double RAMUsageRaw { get; set; }

        public string Name { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
    }
    public class ProcessesReader : Reader<ProcessDescriptor>
    {
        public ProcessesReader(CYRORIO.Root.Common parent) : base(parent, "ProcessesReader")
        {
        }
        /// <summary>
        /// Parses ps aux output; the header line (PID column "PID") is skipped.
        /// </summary>
        public ProcessDescriptor[] Read()
        {
            try
            {
                Results.Clear();
                RawData = new ProcessExecutor(this).Start("ps", "aux");
                RawDataSaveIfAllowed();
                RawDataAsArray = RawData.Split("\n");
                foreach (string str in RawDataAsArray)
                {
                    try
                    {
                        Regex regexPattern = new Regex(@"\s+");
                        var strdata = regexPattern.Replace(str, " ");
                        // The command column is split like every other column, so only its first
                        // space-separated word lands in dt[10]. Arguments are dropped, and
                        // FullName is that word, not the full command line.
                        string[] dt = strdata.Split(" ");
                        if (dt != null && dt.Length >= 11 && dt[1] != "PID")
                        {
                            try
                            {
                                ProcessDescriptor pd = new ProcessDescriptor();
                                pd.PID = dt[1];
                                pd.CPUUsage = dt[2];
                                pd.RAMUsage = dt[3];
                                // Raw values go through To.Double, so '12.5' gives 12.5 and '0.0'
                                // gives 0.
                                pd.CPUUsageRaw = new CYRORIO.macOS.Tools.To().Double(pd.CPUUsage);
                                pd.RAMUsageRaw = new CYRORIO.macOS.Tools.To().Double(pd.RAMUsage);
                                pd.Name = dt[10];
                                pd.FullName = dt[10];
                                // Name keeps only the last path segment, so '/usr/local/bin/tool'
                                // becomes 'tool'. A word ending in '/' keeps its full text,
                                // because its last segment is empty.
                                string[] n = pd.Name.Split('/');
                                if (n!=null && n.Length>0 && !string.IsNullOrEmpty(n[n.Length - 1]))
                                {
                                    pd.Name = n[n.Length - 1];
                                }
                                Results.Add(pd);
                            }
                            catch (Exception ex)
                            {
                                Error(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return Results.ToArray();
        }
    }
}
