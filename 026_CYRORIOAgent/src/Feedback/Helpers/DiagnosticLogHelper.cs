/*
 * Packs diagnostic material into an in-memory zip: log files from configured or platform-default
 * paths, Windows event logs exported to temporary .evtx files, and optionally a generated
 * SystemInfo.txt report. CreateDiagnosticZipData drives the flow. On Windows it first exports
 * event logs, then merges those temporary paths with the expanded file paths and passes the
 * combined list to CreateZipData, which does the blocking file work inside Task.Run. Event log
 * entries travel as "archiveName;fullPath" strings that CreateZipData splits to reach the real
 * file. The temporary exports are deleted in a finally block whether zipping succeeds or throws,
 * and most system probes catch their own exceptions so the report still gets written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Feedback.Options;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Helpers.Zip;
using CYRORIO.Utils.Platform.Windows;
using Hardware.Info;
using Microsoft.Extensions.Logging;
using RegistryKey = CYRORIO.Utils.Platform.Windows.RegistryKey;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CYRORIO.Agent.Feedback.Helpers
{
    public static class DiagnosticLogHelper
    {
        /// <summary>
        /// Inputs for one zip run: size limits, the flag that adds the system report, and identity
        /// and endpoint values that are printed into that report.
        /// </summary>
        public class DiagnosticLogsParams
        {
            public Guid OwnerId { get; set; }
            /// <summary>
            /// Per-file limit compared against FileInfo.Length in bytes; zero or a negative value
            /// turns the check off, so every matching file is added.
            /// </summary>
            public long MaxFileLength { get; set; }
            /// <summary>
            /// Passed unchanged as the size argument of ZipHelper.CreateZipData.
            /// </summary>
            public long MaxUploadFileSize { get; set; }
            /// <summary>
            /// When true, CreateZipData appends a generated SystemInfo.txt entry after all file
            /// entries.
            /// </summary>
            public bool SystemInfo { get; set; }

            /// <summary>
            /// These three values are written to the configuration section only when they are not
            /// null or whitespace, so unset ones leave no line at all.
            /// </summary>
            public string ApiClientEndpoint { get; set; }
            public string SELLARIOStageKey { get; set; }
            public string WorkerNodeEndpoint { get; set; }
        }

        /// <summary>
        /// Holds preformatted strings such as "16,384.00 MB" produced by GetMemoryInfo; any field
        /// not assigned stays null and prints as empty text.
        /// </summary>
        private class MemoryHumanInfo
        {
            public string TotalPhysicalMemory { get; set; }
            public string TotalVirtualMemory { get; set; }
            public string AvailableMemory { get; set; }
        }

        /// <summary>
        /// Plain copy of the name and core count taken from SystemHelper.GetCpuList, so the report
        /// does not hold on to the hardware library's objects.
        /// </summary>
        private class CpuInfo
        {
            public string Name { get; set; }
            public uint NumberOfCores { get; set; }
        }

        private class MemoryInfo
        {
            public string TotalPhysicalMemory { get; set; }
            public string TotalVirtualMemory { get; set; }
            public string AvailableMemory { get; set; }
        }

        /// <summary>
        /// Exports event logs first so their temporary paths can join the file list, then zips
        /// everything. The deletion list comes back through an out parameter, which lets the
        /// finally block remove the exports even when CreateZipData throws. Both lists start empty
        /// so that on other platforms the merge and the cleanup loop simply have nothing to do.
        /// </summary>
        public static async Task<byte[]> CreateDiagnosticZipData(FeedbackOptions feedbackOptions, DiagnosticLogsParams prm, ILogger logger)
        {
            List<string> windowsEventLogsPaths = new List<string>();
            List<string> eventLogsDelPaths = new List<string>();
            if (OperatingSystem.IsWindows())
            {
                // CreateEventLogs catches its own errors, so a failed export shrinks both lists
                // instead of aborting the zip.
                windowsEventLogsPaths = CreateEventLogs(feedbackOptions.WindowsEventMaxDays, feedbackOptions.WindowsEventLogs, logger, out eventLogsDelPaths);                
            }

            string[] defaultFeedbackPaths = GetDefaultPaths();
            List<string> paths = GetFeedbackPaths(feedbackOptions.Paths, windowsEventLogsPaths, defaultFeedbackPaths);

            try
            {
                return await CreateZipData(prm, paths, logger);
            }
            finally
            {
                // Each delete is tried separately and only logged on failure, so one locked file
                // does not keep the remaining temporary exports from being removed.
                foreach (var path in eventLogsDelPaths)
                {
                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, $"Failed to delete file: {path}");
                        }                        
                    }
                }
            }            
        }

        /// <summary>
        /// Chooses the built-in path list for the current OS; on any other platform the
        /// PlatformNotSupportedException escapes CreateDiagnosticZipData before any zipping starts.
        /// </summary>
        private static string[] GetDefaultPaths()
        {
            if (OperatingSystem.IsWindows())
            {
                return FeedbackOptions.WindowsPathsDefault;
            }
            else if (OperatingSystem.IsMacOS())
            {
                return FeedbackOptions.MacPathsDefault;
            }
            else if (OperatingSystem.IsLinux())
            {
                return FeedbackOptions.LinuxPathsDefault;
            }
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// A null list falls back to the defaults, but an empty array is kept and yields no file
        /// paths. Each entry gets the product-name placeholder substituted, environment variables
        /// expanded and is then made absolute against the current directory; for example
        /// "%TEMP%\{CYRORIOAgentProductKey}\*.log" with TEMP set to C:\Temp and product name "X"
        /// becomes "C:\Temp\X\*.log". The event log entries are appended afterwards, so their
        /// "name;path" form is not passed through GetFullPath.
        /// </summary>
        private static List<string> GetFeedbackPaths(string[] feedbackPaths, List<string> eventLogsPaths, string[] defaultFeedbackPaths)
        {
            List<string> resultPaths = new List<string>();
            if (feedbackPaths == null)
            {
                feedbackPaths = defaultFeedbackPaths;
            }
            string cyrorioAgentProductKey = AgentConstants.GetCyrorioAgentProductName();
            resultPaths.AddRange(feedbackPaths.Select(x => Path.GetFullPath(Environment.ExpandEnvironmentVariables(x.Replace("{CYRORIOAgentProductKey}", cyrorioAgentProductKey)))));
            resultPaths.AddRange(eventLogsPaths);

            return resultPaths;
        }

        /// <summary>
        /// Exports each requested event log, limited to recent days, into its own temporary .evtx
        /// file. A null or empty list falls back to the defaults, and a day count of zero or less
        /// is raised to 1. The method returns zip-list entries and, through delPaths, the temporary
        /// files the caller must delete.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static List<string> CreateEventLogs(int windowsEventMaxDays, string[] windowsEventLogs, ILogger logger, out List<string> delPaths)
        {
            List<string> resultPaths = new List<string>();
            delPaths = new List<string>();
            try
            {
                if (windowsEventLogs == null || windowsEventLogs.Length == 0)
                {
                    windowsEventLogs = FeedbackOptions.WindowsEventLogsDefault;
                }
                if (windowsEventLogs.Any())
                {
                    int eventMaxDays = windowsEventMaxDays;
                    if (eventMaxDays <= 0)
                    {
                        eventMaxDays = 1;
                    }
                    // The cutoff is computed from local time, but only its date is used below and
                    // it is written with a Z suffix, so the filter starts at midnight UTC of that
                    // local calendar date; with 3 days it keeps events from the start of the date
                    // three days back.
                    DateTime eventMinDate = DateTime.Now.AddDays(-eventMaxDays);

                    foreach (string eventLogName in windowsEventLogs)
                    {
                        try
                        {
                            // Event log XPath filter that keeps only records whose
                            // TimeCreated/@SystemTime is at or after the cutoff.
                            string eventLogQuery = $"*[System[TimeCreated[@SystemTime >= \'" + $"{eventMinDate:yyyy-MM-dd}T00:00:00.000000000Z" + "\']]]";
                            // The temporary name is the log name plus a UTC timestamp accurate to
                            // the second, in the form "{log}_yyyyMMddTHHmmss.evtx", placed in the
                            // user's temp folder.
                            string tempFilePath = Path.Combine(Path.GetTempPath(), $"{eventLogName}_{DateTime.UtcNow:yyyyMMddTHHmmss}.evtx");

                            WindowsEventLog.ExportLogAndMessages(eventLogName, PathType.LogName, eventLogQuery, tempFilePath);
                            // Recorded for deletion only after the export call returns, so the
                            // caller deletes only files that this loop reported as exported.
                            delPaths.Add(tempFilePath);
                            // Packs an archive-style name and the real path into one string
                            // separated by ';'. CreateZipData reads only the part after the
                            // semicolon and derives the entry name from the file's own parent
                            // folder.
                            resultPaths.Add($@"eventLogs{Path.DirectorySeparatorChar}{Path.GetFileName(tempFilePath)};" + tempFilePath);
                        }
                        catch (Exception ex)
                        {
                            // Caught per log so that a missing or inaccessible log does not stop
                            // the others from being exported.
                            logger.Error(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return resultPaths;
        }

        /// <summary>
        /// Turns the path list into zip entries on a thread-pool thread. Each path is treated as a
        /// '*' mask, an existing file or an existing folder, checked in that order. Paths matching
        /// none of these are silently dropped, and any exception for one path is swallowed so the
        /// remaining paths are still processed. Entry names take the form "parentFolder\fileName".
        /// </summary>
        private static async Task<byte[]> CreateZipData(DiagnosticLogsParams prm, IEnumerable<string> paths, ILogger logger)
        {
            return await Task.Run(() =>
            {
                List<BaseZipEntry> zipEntries = new List<BaseZipEntry>();

                foreach (string path in paths)
                {
                    try
                    {
                        string executePath = path;
                        // Only the second segment is used when a semicolon is present, so a path
                        // containing three segments also resolves to its middle part.
                        string[] parts = executePath.Split(';');
                        if (parts.Length >= 2)
                        {
                            executePath = parts[1];
                        }

                        // Only '*' switches to mask mode; a path using only '?' falls through to
                        // the File.Exists check and is not expanded.
                        if (executePath.Contains('*'))
                        {
                            // File by mask
                            var directoryPath = Path.GetDirectoryName(executePath);
                            // The wildcard is applied to the file-name part only, so the directory
                            // portion must exist exactly as written; for example
                            // "C:\App\Logs\*.log" lists matching files in C:\App\Logs and names
                            // the entries "Logs\agent.log".
                            if (Directory.Exists(directoryPath))
                            {
                                var directoryName = Path.GetFileName(directoryPath);
                                foreach (var file in Directory.GetFiles(directoryPath, Path.GetFileName(executePath)).ToArray())
                                {
                                    // Re-checked because a listed file may disappear before it is
                                    // measured, which would otherwise throw and drop the rest of
                                    // this mask.
                                    if (File.Exists(file))
                                    {
                                        long length = new FileInfo(file).Length;
                                        // A file larger than the limit is logged and skipped while
                                        // the loop continues; with a limit of 10,000,000 bytes, a
                                        // 12,000,000-byte file is left out and smaller ones are
                                        // still added.
                                        if ((prm.MaxFileLength > 0) && (length > prm.MaxFileLength))
                                        {
                                            logger.Information($"SendDiagnosticLog: {file} - SKIPPED (length = {length})");
                                            continue;
                                        }

                                        logger.Information($"SendDiagnosticLog: {file} - ADDED (length = {length})");
                                        zipEntries.Add(new FileZipEntry($@"{directoryName}{Path.DirectorySeparatorChar}{Path.GetFileName(file)}", file));
                                    }
                                }
                            }
                        }
                        else if (File.Exists(executePath))
                        {
                            // File
                            long length = new FileInfo(executePath).Length;
                            if ((prm.MaxFileLength > 0) && (length > prm.MaxFileLength))
                            {
                                logger.Information($"SendDiagnosticLog: {executePath} - SKIPPED (length = {length})");
                                continue;
                            }

                            // The entry is named after the immediate parent folder; for an export
                            // at "C:\Temp\System_x.evtx" the archive name is "Temp\System_x.evtx".
                            string directoryName = Path.GetFileName(Path.GetDirectoryName(executePath));
                            logger.Information($"SendDiagnosticLog: {executePath} - ADDED (length = {length})");
                            zipEntries.Add(new FileZipEntry($@"{directoryName}{Path.DirectorySeparatorChar}{Path.GetFileName(executePath)}", executePath));
                        }
                        else if (Directory.Exists(executePath))
                        {
                            // Folder
                            var directoryName = Path.GetFileName(Path.GetFileName(executePath));
                            // Directory.GetFiles without a search option returns only top-level
                            // files, so subfolders of a configured folder are not included.
                            foreach (var file in Directory.GetFiles(executePath).ToArray())
                            {
                                if (File.Exists(file))
                                {
                                    long length = new FileInfo(file).Length;
                                    if ((prm.MaxFileLength > 0) && (length > prm.MaxFileLength))
                                    {
                                        logger.Information($"SendDiagnosticLog: {file} - SKIPPED (length = {length})");
                                        continue;
                                    }

                                    logger.Information($"SendDiagnosticLog: {file} - ADDED (length = {length})");
                                    zipEntries.Add(new FileZipEntry($@"{directoryName}{Path.DirectorySeparatorChar}{Path.GetFileName(file)}", file));
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // The report is added last, as an in-memory data entry, so it is built only after
                // every file has been collected.
                if (prm.SystemInfo)
                {
                    logger.Information("SendDiagnosticLog: Collecting system info...)");

                    string systemInformation = GetSystemInformation(prm, logger);
                    logger.Information($"SendDiagnosticLog: SystemInfo.txt - ADDED (length = {systemInformation.Length})");
                    zipEntries.Add(new DataZipEntry("SystemInfo.txt", systemInformation));
                }

                return ZipHelper.CreateZipData(zipEntries, prm.MaxUploadFileSize);
            });
        }

        /// <summary>
        /// Builds the plain-text report in fixed sections separated by blank lines. The framework,
        /// software and antivirus sections appear only on Windows. Calls made here outside any try
        /// block, such as the entry-assembly version or the admin check, pass their exceptions up
        /// and fail the whole zip task.
        /// </summary>
        private static string GetSystemInformation(DiagnosticLogsParams prm, ILogger logger)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Product information:");
            sb.AppendLine($" Product: {AgentConstants.GetCyrorioAgentProductName()}");
            sb.AppendLine($" Version: {Assembly.GetEntryAssembly().GetName().Version}");
            sb.AppendLine($" CommandLine: {Environment.CommandLine}");
            sb.AppendLine();
            sb.AppendLine("License information:");
            sb.AppendLine($" Owner ID: {prm.OwnerId}");
            sb.AppendLine($" HID: {MSP360Data.GetHid(false)}");
            sb.AppendLine($" Computer name: {Environment.MachineName}");
            sb.AppendLine($" Language: {Thread.CurrentThread.CurrentCulture}");
            sb.AppendLine();
            sb.AppendLine("System Information:");
            sb.AppendLine($" Operating system: {GetOsVersion()}");
            sb.AppendLine($" Desription: {RuntimeInformation.OSDescription}");

            // The three OS lines below are written only when their helper returns a non-empty
            // value; those helpers return empty text on non-Windows systems, so these lines
            // disappear there.
            string osDisplayVersion = GetOsDisplayVersion();
            if (!string.IsNullOrEmpty(osDisplayVersion))
            {
                sb.AppendLine($" Version: {osDisplayVersion}");
            }

            string osInstallDate = GetOsInstallDate();
            if (!string.IsNullOrEmpty(osInstallDate))
            {
                sb.AppendLine($" Installed on: {osInstallDate}");
            }

            string osUpdatedBuildRevision = GetOsUpdatedBuildRevision();
            if (!string.IsNullOrEmpty(osUpdatedBuildRevision))
            {
                sb.AppendLine($" OS build: {osUpdatedBuildRevision}");
            }

            sb.AppendLine($" OS architecture: {GetOsArchitecture()}");
            sb.AppendLine($" User: {(string.IsNullOrWhiteSpace(Environment.UserDomainName) ? "" : Environment.UserDomainName + "\\") + Environment.UserName} Administrator: {SystemHelper.IsAdminUser(true)}");
            sb.AppendLine($" .NET Core version: {Environment.Version}");
            if (OperatingSystem.IsWindows())
            {
                sb.AppendLine($" Installed framework versions: {GetFrameworkVersions(logger)}");
            }
            sb.AppendLine($" Current culture: {Thread.CurrentThread.CurrentCulture}");
            sb.AppendLine($" Current UI culture: {Thread.CurrentThread.CurrentUICulture}");
            sb.AppendLine($" IP: {GetIPAddresses(logger)}");
            sb.AppendLine($" Time zone: {TimeZoneInfo.Local.DisplayName}");
            // TickCount64 counts milliseconds since system start, so 90,061,000 ms prints as
            // "1.01:01:01".
            sb.AppendLine($" System uptime: {TimeSpan.FromMilliseconds(Environment.TickCount64)}");

            sb.AppendLine();
            {
                sb.AppendLine("Configuration information:");

                if (!string.IsNullOrWhiteSpace(prm.ApiClientEndpoint))
                {
                    sb.AppendLine($" CYRORIO Client Endpoint: {prm.ApiClientEndpoint}");
                }
                if (!string.IsNullOrWhiteSpace(prm.SELLARIOStageKey))
                {
                    sb.AppendLine($" SELLARIO Stage Key: {prm.SELLARIOStageKey}");
                }
                if (!string.IsNullOrWhiteSpace(prm.WorkerNodeEndpoint))
                {
                    sb.AppendLine($" Worker Node Endpoint: {prm.WorkerNodeEndpoint}");
                }
            }

            sb.AppendLine();
            sb.AppendLine("Hardware:");
            // GetCpuInfo returns an empty or partial array on failure, so this loop may print no
            // CPU lines.
            foreach (var cpu in GetCpuInfo(logger))
            {
                sb.AppendLine($" CPU: {cpu.Name} (Core count: {cpu.NumberOfCores})");
            }
            var memoryInfo = GetMemoryInfo(logger);
            sb.AppendLine($" Memory: {memoryInfo.TotalPhysicalMemory} (Virtual: {memoryInfo.TotalVirtualMemory} Free: {memoryInfo.AvailableMemory})");
            // Only fixed drives are listed, and each is wrapped in its own try because reading the
            // label, format or sizes can throw for a single volume.
            foreach (var driveInfo in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed))
            {
                try
                {
                    // Integer division turns bytes into whole gigabytes before formatting, so
                    // 1,610,612,736 bytes becomes 1536, then 1, and prints as "1.00".
                    sb.AppendLine($" Disk: {driveInfo.Name} (Label: {driveInfo.VolumeLabel} Format: {driveInfo.DriveFormat}" +
                    $" Free: {driveInfo.TotalFreeSpace / 1048576 / 1024 :N} GB of {driveInfo.TotalSize / 1048576 / 1024 :N} GB)");
                }
                catch
                {
                }
            }
            sb.AppendLine();

            if (OperatingSystem.IsWindows())
            {
                sb.AppendLine("Software:");
                foreach (string software in GetSoftwares())
                {
                    sb.AppendLine($" {software}");
                }
                sb.AppendLine();
            }

            sb.AppendLine("Runtime Information:");
            sb.AppendLine($" 64-bit process: {Environment.Is64BitProcess}");
            Process currentProcess = Process.GetCurrentProcess();
            sb.AppendLine($" Process name: {currentProcess.ProcessName}");
            // Also integer-divided before :N formatting, so 157,286,400 bytes shows as "150.00
            // MB".
            sb.AppendLine($" Working set: {currentProcess.WorkingSet64 / 1048576:N} MB");
            sb.AppendLine($" Private memory size: {currentProcess.PrivateMemorySize64 / 1048576:N} MB");
            sb.AppendLine($" Processor time: {currentProcess.TotalProcessorTime}");

            sb.AppendLine();

            if (OperatingSystem.IsWindows())
            {
                sb.AppendLine("Installed antivirus:");
                foreach (string antivirus in GetAntiviruses())
                {
                    sb.AppendLine($" {antivirus}");
                }
                sb.AppendLine();
            }

            sb.AppendLine("Modules:");
            // Loaded modules are listed in path order, and only those whose file still exists on
            // disk. A failing version lookup is logged and leaves "N/A" in the line.
            foreach (ProcessModule m in currentProcess.Modules.OfType<ProcessModule>().OrderBy(x => x.FileName))
            {
                if (File.Exists(m.FileName))
                {
                    string fileVersion = "N/A";
                    try
                    {
                        fileVersion = m.FileVersionInfo.FileVersion;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                    sb.AppendLine($" {m.FileName} (Version: {fileVersion})");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Collects installed .NET Framework versions from the registry as a comma-separated
        /// string: subkey names under NDP that start with "v." are added with that two-character
        /// prefix removed, then the v4 Full "Release" value is translated into a version label.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string GetFrameworkVersions(ILogger logger)
        {
            List<string> versions = new List<string>();

            // Thresholds are checked from highest to lowest, so the first match is the newest
            // version whose minimum release number is not above the key; for example 394806 fails
            // every check down to 394802 and yields "4.6.2". A key below 378389 yields an empty
            // string, which still adds an empty item to the joined list.
            string CheckFor45PlusVersion(int releaseKey)
            {
                if (releaseKey >= 528040)
                    return "4.8 or later";
                if (releaseKey >= 461808)
                    return "4.7.2";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";
                // This code should never execute. A non-null release key should mean
                // that 4.5 or later is installed.
                return string.Empty;
            }

            try
            {
                // A null result means the key could not be read, and subkey listing is skipped
                // while the Release lookup below still runs.
                var subKeyNames = Registry.GetSubKeyNames(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP");
                if (subKeyNames != null)
                {
                    foreach (string subKeyName in subKeyNames)
                    {
                        if (subKeyName.StartsWith("v."))
                        {
                            versions.Add(subKeyName.Substring(2));
                        }
                    }
                }

                // The "as int?" cast gives null when the value is missing or stored with another
                // type, and in that case no Release-based entry is added.
                int? releaseKey = Registry.GetValue(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release") as int?;
                if (releaseKey != null)
                {
                    versions.Add(CheckFor45PlusVersion(releaseKey.Value));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during getting framework versions");
            }

            return string.Join(", ", versions);
        }

        /// <summary>
        /// Returns the IPv4 addresses of active Ethernet adapters, excluding adapters whose
        /// description contains "virtual" or "pseudo" in any letter case, and excluding loopback
        /// addresses. Adapters of other types, such as wireless, are not listed.
        /// </summary>
        private static string GetIPAddresses(ILogger logger)
        {
            List<string> result = new List<string>();

            try
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in networkInterfaces)
                {
                    // Properties are read for every adapter before the filter, so an exception on
                    // any adapter ends the scan and the addresses gathered up to that point are
                    // returned.
                    var properties = ni.GetIPProperties();

                    if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) && (ni.OperationalStatus == OperationalStatus.Up) && (!ni.Description.ToLower().Contains("virtual")) && (!ni.Description.ToLower().Contains("pseudo")))
                    {
                        foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                        {
                            if ((ip.Address.AddressFamily == AddressFamily.InterNetwork) && !IPAddress.IsLoopback(ip.Address))
                            {
                                result.Add(ip.Address.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during getting IP addresses");
            }

            return string.Join(", ", result);
        }

        /// <summary>
        /// Copies CPU name and core count from SystemHelper; if enumeration throws partway, the
        /// entries already copied are still returned.
        /// </summary>
        private static CpuInfo[] GetCpuInfo(ILogger logger)
        {
            List<CpuInfo> cpuInfo = new List<CpuInfo>();
            try
            {
                foreach (CPU cpu in SystemHelper.GetCpuList(true))
                {
                    cpuInfo.Add(new CpuInfo { Name = cpu.Name, NumberOfCores = cpu.NumberOfCores });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during getting CPU info");
            }

            return cpuInfo.ToArray();
        }

        /// <summary>
        /// On Windows reads the Caption of the first Win32_OperatingSystem object through WMI;
        /// elsewhere uses Environment.OSVersion. It returns an empty string when WMI yields nothing
        /// and null on an exception; either prints as an empty value.
        /// </summary>
        private static string GetOsVersion()
        {
            try
            {
                string result = string.Empty;
                if (OperatingSystem.IsWindows())
                {
                    WmiObject[] wmiObjects = WmiHelper.GetObjects(@"SELECT Caption FROM Win32_OperatingSystem", "Caption", 1);
                    if (wmiObjects.Any() && wmiObjects[0].Properties.Any())
                    {
                        result = wmiObjects[0].Properties[0].Value as string;
                    }
                }
                else
                {
                    result = Environment.OSVersion.ToString();
                }

                return result;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GetOsVersion: the WMI OSArchitecture text on Windows, otherwise "64-bit"
        /// or "32-bit" from Environment.Is64BitOperatingSystem, and null on an exception.
        /// </summary>
        private static string GetOsArchitecture()
        {
            try
            {
                string result = string.Empty;
                if (OperatingSystem.IsWindows())
                {
                    var wmiObjects = WmiHelper.GetObjects(@"SELECT OSArchitecture FROM Win32_OperatingSystem", "OSArchitecture", 1);
                    if (wmiObjects.Any() && wmiObjects[0].Properties.Any())
                    {
                        result = wmiObjects[0].Properties[0].Value as string;
                    }
                }
                else
                {
                    result = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
                }
                return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string off Windows and null when the registry value is missing or not a
        /// string; in both cases the caller omits the "Version" line.
        /// </summary>
        private static string GetOsDisplayVersion()
        {
            try
            {
                string result = string.Empty;

                if (OperatingSystem.IsWindows())
                {
                    result = Registry.GetValue(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion") as string;
                }

                return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Joins CurrentBuild and UBR as "build.revision", so "19045" with 3930 gives "19045.3930".
        /// Without UBR only the build is returned, and if both values are missing the result is
        /// empty and the caller skips the line.
        /// </summary>
        private static string GetOsUpdatedBuildRevision()
        {
            try
            {
                string result = string.Empty;

                if (OperatingSystem.IsWindows())
                {
                    string currentBuild = Registry.GetValue(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild") as string;
                    int? ubr = Registry.GetValue(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "UBR") as int?;
                    if (ubr != null)
                    {
                        result = $"{currentBuild}.{ubr}";
                    }
                    else
                    {
                        result = currentBuild ?? "";
                    }
                }

                return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// InstallDate is read as seconds since the Unix epoch. DateTime.Parse turns the Z-suffixed
        /// epoch into local time, so the result is printed in the machine's time zone and culture;
        /// a value of 86,400 shows the moment one day after the epoch.
        /// </summary>
        private static string GetOsInstallDate()
        {
            try
            {
                string result = string.Empty;

                if (OperatingSystem.IsWindows())
                {
                    int? dateInSeconds = Registry.GetValue(RegistryKey.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallDate") as int?;
                    if (dateInSeconds != null)
                    {
                        result = $"{DateTime.Parse("1970-01-01T00:00:00Z").AddSeconds(dateInSeconds.Value)}";
                    }
                }

                return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Formats total and available physical memory in megabytes rounded to whole numbers, so
        /// 17,179,869,184 bytes prints as "16,384.00 MB" under an English culture. If the status
        /// call throws, the error is logged and the fields stay null.
        /// </summary>
        private static MemoryHumanInfo GetMemoryInfo(ILogger logger)
        {
            MemoryHumanInfo result = new MemoryHumanInfo();
            try
            {
                var memStatus = SystemHelper.GetMemoryStatus();
                result.TotalPhysicalMemory = $"{Math.Round(Convert.ToDouble(memStatus.TotalPhysical) / (1024 * 1024), 0):N} MB";
                result.AvailableMemory = $"{Math.Round(Convert.ToDouble(memStatus.AvailablePhysical) / (1024 * 1024), 0):N} MB";
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error during getting memory info");
            }
            return result;
        }

        /// <summary>
        /// Queries the root\SecurityCenter2 WMI namespace for antivirus products, keeps the first
        /// property value of each object that has any, and returns the names with duplicates
        /// removed in sorted order. Any failure is swallowed and yields an empty list.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string[] GetAntiviruses()
        {
            List<string> resultPaths = new List<string>();
            try
            {
                foreach (var wmiObject in WmiHelper.GetObjects(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct", "displayName", 10000).Where(x => x.Properties.Any()))
                {                    
                   resultPaths.Add(wmiObject.Properties[0].Value as string);
                }
            }
            catch
            {
            }

            return resultPaths.Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Builds one line per installed program found under the HKLM Uninstall key, skipping
        /// subkeys without a DisplayName. The version is dropped when the name already ends with
        /// it, so "Tool 1.2" with version "1.2" keeps only the name.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string[] GetSoftwares()
        {
            List<Tuple<string, string>> results = new List<Tuple<string, string>>();
            try
            {
                string regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string[] keyNames = Registry.GetSubKeyNames(RegistryKey.LocalMachine, regPath);
                if (keyNames != null)
                {
                    foreach (string keyName in keyNames)
                    {
                        // An exception while reading any single subkey reaches the outer catch,
                        // which ends the scan and returns the lines collected up to that point.
                        RegistryValue[] registryValues = Registry.GetValues(RegistryKey.LocalMachine, regPath + @"\" + keyName);
                        string displayName = registryValues.FirstOrDefault(x => x.Name == "DisplayName")?.Value as string;
                        if (!string.IsNullOrEmpty(displayName))
                        {
                            string displayVersion = registryValues.FirstOrDefault(x => x.Name == "DisplayVersion")?.Value as string;
                            if (!string.IsNullOrEmpty(displayVersion) && displayName.EndsWith(displayVersion))
                            {
                                displayVersion = string.Empty;
                            }

                            string publisher = registryValues.FirstOrDefault(x => x.Name == "Publisher")?.Value as string;
                            string installLocation = registryValues.FirstOrDefault(x => x.Name == "InstallLocation")?.Value as string;
                            string installDate = registryValues.FirstOrDefault(x => x.Name == "InstallDate")?.Value as string;
                            string uninstallString = registryValues.FirstOrDefault(x => x.Name == "UninstallString")?.Value as string;

                            string sortValue = $"{displayName} {displayVersion} [{publisher}]: {installDate} {installLocation} (uninstallString={uninstallString})";
                            // Empty fields leave runs of spaces and an empty "[]", which these
                            // replacements and the trim cut out; a name "Tool" with only an
                            // uninstall string "X" goes from "Tool  []:   (uninstallString=X)" to
                            // "Tool: (uninstallString=X)". Each two-space run is removed outright
                            // rather than reduced to one space.
                            sortValue = sortValue.Replace("  ", "").Replace("  ", "").Replace("[]", "").TrimEnd();

                            results.Add(new Tuple<string, string>(displayName + " " + displayVersion, sortValue));
                        }
                    }
                }
            }
            catch
            {
            }

            // Sorted by "name version" but returns the detailed lines; Distinct keeps the first
            // occurrence in sequence, so the sorted order survives while identical lines collapse
            // to one.
            return results.OrderBy(x => x.Item1).Select(x => x.Item2).Distinct().ToArray();
        }
    }
}
