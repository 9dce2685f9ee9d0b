/*
 * Wraps the Homebrew command line on macOS: it finds the brew binary, picks a user from the login
 * history, writes each command into a temporary shell script, runs it under a timeout and parses
 * the text output into SoftwareBrewDetail objects. Calls go from the public query and action
 * methods through ExecuteBrewAsUser to RunShellCommand and then RunCommandWithTimeout, which
 * always ends with KillProcess. Three static MemoryCache instances, shared by every SoftwareBrew
 * object, hold the installed list, per-package details and search results for a day. Install,
 * uninstall and upgrade reset only the installed-list cache. Package names and search terms are
 * filtered by SanitizeBrewArgument before they are appended to a command.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Caching;
using System.Text;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class SoftwareBrew
    {
        // Timeout constants at class level
        private const int HourInMilliseconds = 3600000;    // 1 hour
        /// <summary>
        /// Lifetime of every cache entry added below: 1440 minutes, an absolute expiry 24 hours
        /// after insertion.
        /// </summary>
        private const int MinutesInDay = 1440;

        // Memory cache instances
        private static MemoryCache CacheInstalledSoftware = new MemoryCache(EBrewCacheKeys.EBC_BREW_LIST.AsString(), config: null);
        private static MemoryCache CacheInstalledDetailSoftware = new MemoryCache(EBrewCacheKeys.EBC_DETAIL.AsString(), config: null);
        private static MemoryCache CacheInstalledSearchSoftware = new MemoryCache(EBrewCacheKeys.EBC_SEARCH.AsString(), config: null);

        public SoftwareBrew()
        {
        }

        /// <summary>
        /// Checks EBP_M1 first, so if both paths exist that one wins; a null result makes
        /// ExecuteBrewAsUser return EBE_NOT_INSTALLED instead of running anything.
        /// </summary>
        public string GetBrewPath()
        {
            // Check common Homebrew installation paths
            if (File.Exists(EBrewPaths.EBP_M1.AsString()))
                return EBrewPaths.EBP_M1.AsString();

            if (File.Exists(EBrewPaths.EBP_INTEL.AsString()))
                return EBrewPaths.EBP_INTEL.AsString();

            return null;
        }

        /// <summary>
        /// Runs a process with a timeout and captures its output
        /// </summary>
        private (string output, string error, int exitCode) RunCommandWithTimeout(string filename, string arguments, int timeoutMs = HourInMilliseconds, CancellationToken ct = default)
        {
            // These builders are filled from thread-pool callbacks while the process runs and are
            // read only after the wait and KillProcess have finished.
            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();
            int exitCode = 0;

            // Create the process first
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = filename,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true
                }
            };

            // Set up event handlers before starting
            process.OutputDataReceived += (sender, e) =>
            {
                // Null and empty lines are dropped, so blank lines from the process never reach
                // the returned text.
                if (!string.IsNullOrEmpty(e?.Data))
                {
                    outputBuilder.AppendLine(e.Data);
                }
            };

            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e?.Data))
                {
                    errorBuilder.AppendLine(e.Data);
                }
            };

            // Start the process and read asynchronously
            process.Start();

            // Start async reading of streams
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // With the default the timer fires after 3600000 ms, which is one hour; the linked
            // token below cancels on that timer or on the caller's token, whichever comes first.
            var cts = new CancellationTokenSource(timeoutMs);
            
            // Create a linked cancellation token combining the caller's token and the timeout token
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, cts.Token);

            // processTask.Wait rethrows a cancellation of the linked token as an
            // AggregateException, which lands in the catch below.
            try
            {
                // Create a task that waits for the process to exit
                var processTask = Task.Run(async () =>
                {
                    await process.WaitForExitAsync(linkedCts.Token);
                }, linkedCts.Token);

                // Check for cancellation or timeout
                processTask.Wait();

                if (process != null)
                    exitCode = process.ExitCode;
            }
            catch
            {
                // Any exception from the wait, whether timeout, caller cancellation or another
                // failure, produces exit code 124 and the LS_CANCELED_BY_USER text, so callers
                // cannot tell these causes apart.
                exitCode = 124;
                errorBuilder.AppendLine(LocalizedStrings.LS_CANCELED_BY_USER.AsString());
            }

            // Ensure the process is terminated if it's still running
            KillProcess(process);

            return (outputBuilder.ToString(), errorBuilder.ToString(), exitCode);
        }

        /// <summary>
        /// Called on every path, including after a normal exit, so each step is wrapped separately:
        /// a failure in one step must not skip the ones after it.
        /// </summary>
        private void KillProcess(Process process)
        {
            if (process == null)
                return;

            // Ensure the process is terminated if it's still running
            try
            {
                // First cancel async operations if they're still pending
                process.CancelOutputRead();
                process.CancelErrorRead();
            }
            catch
            {
                // Ignore errors if cancellation fails
            }

            try
            {
                // On a process that has already exited, Kill throws, and that exception is
                // swallowed here.
                process.Kill();
            }
            catch
            {
                // Ignore exceptions if the process is already terminated
            }

            try
            {
                process.Close();
            }
            catch
            {
                // Ignore exceptions if the process is already terminated
            }
        }
        /// <summary>
        /// Exceptions thrown while writing the script or running the process are added to the error
        /// text; the exit code then stays at -1 because the assignments after the failing call
        /// never run.
        /// </summary>
        private (string output, string error, int exitCode) RunShellCommand(string command, CancellationToken ct, string args = "", int timeoutMs = HourInMilliseconds)
        {
            string shell = EBrewPaths.AP_SHELL.AsString();

            string output = string.Empty;
            string error = string.Empty;
            int exitCode = -1;
            string scriptFile = string.Empty;
            try
            {
                // Create a temporary script file to execute
                string fileName = Guid.NewGuid().ToString() + ESoftwareBrew.ES_BREW_MACOS_CMD_FILE.AsString() + EBrewStrings.SS_FILE_EXTENSION.AsString();
                // The GUID prefix gives each call its own script file, so concurrent commands in
                // ScriptsDir do not overwrite each other.
                scriptFile = Path.Combine(CYRORIO.Plugins.CommonDefines.CommonPaths.ScriptsDir, fileName);
                File.WriteAllText(scriptFile, command);
                // The shell gets SS_FORMAT_FILE_ARG, the script path, SS_FORMAT_QUOTED and the
                // extra args, concatenated with no escaping of the path.
                var shellResult = RunCommandWithTimeout(shell, EBrewStrings.SS_FORMAT_FILE_ARG.AsString() + scriptFile + EBrewStrings.SS_FORMAT_QUOTED.AsString() + args, timeoutMs, ct);
                output = shellResult.output;
                error = shellResult.error;
                exitCode = shellResult.exitCode;
            }
            catch (Exception ex)
            {
                error += ex.Message;
            }

            // The script is deleted whether or not the run succeeded, and a failed delete is
            // ignored so it never changes the result.
            try
            {
                if (File.Exists(scriptFile))
                    File.Delete(scriptFile);
            }
            catch
            {
            }
            return (output, error, exitCode);
        }

        public string GetLastUser(CancellationToken ct = default)
        {
            // The awk program takes the first account name in the last output, skipping root,
            // reboot, shutdown and similar pseudo-entries and any name with characters outside
            // letters, digits, underscore, dot and hyphen. If that yields nothing, the first user
            // listed by who is used.
            var shellResult = RunShellCommand(@"USERINST=$(last | awk '
$1 ~ /^(root|reboot|shutdown|wtmp|runlevel|btmp)$/ { next }
$1 !~ /^[[:alnum:]_.-]+$/ { next }
{ print $1; exit } 
') 
if [ -z ""$USERINST"" ]; then 
USERINST=$(who | awk 'NR==1 {print $1}') 
fi  
echo $USERINST", ct, EBrewStrings.SS_EMPTY_STRING.AsString(), HourInMilliseconds);

            string output = string.Empty;
            if (!string.IsNullOrWhiteSpace(shellResult.output))
            {
                output = shellResult.output;
            }
            
            // EBC_OK text is removed from the output before trimming; an empty result makes
            // ExecuteBrewAsUser fail with EBE_NOT_FOUND_USER.
            output = output.Replace(EBrewCmds.EBC_OK.AsString(), EBrewStrings.SS_EMPTY_STRING.AsString());
            output = output.Trim();
            return output;
        }

        /// <summary>
        /// Every call runs GetLastUser again, so each brew invocation costs at least two shell
        /// processes, with no caching of the user.
        /// </summary>
        public (string output, string error, int exitCode) ExecuteBrewAsUser(string brewParams, CancellationToken ct = default)
        {
            string brewPath = GetBrewPath();
            if (string.IsNullOrWhiteSpace(brewPath))
            {
                return (EBrewStrings.SS_EMPTY_STRING.AsString(), EBrewError.EBE_NOT_INSTALLED.AsString(), -1);
            }

            string lastUser = GetLastUser(ct);
            if (string.IsNullOrWhiteSpace(lastUser))
            {
                return (EBrewStrings.SS_EMPTY_STRING.AsString(), EBrewError.EBE_NOT_FOUND_USER.AsString(), -1);
            }
            // Build the command 
            string command = EBrewCmds.EBC_SUDO.AsString() + lastUser + EBrewCmds.EBC_EXEC.AsString() + brewPath + EBrewStrings.SS_SPACE.AsString() + brewParams + EBrewCmds.EBC_SUFFIX_CMD.AsString();
            var result = RunShellCommand(command, ct, EBrewStrings.SS_EMPTY_STRING.AsString(), HourInMilliseconds);
            // Only the error stream is checked for ES_MISSING_TAP, compared case-insensitively,
            // and the tap is added at most once per call.
            if (result.error != null && result.error.Contains(ESoftwarePBErrors.ES_MISSING_TAP.AsString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // If this retry succeeds, its result replaces the first one. If it throws, the
                // finally block still runs the update command and the exception then propagates to
                // the caller.
                try
                {
                // Build the command
                string addBrewTap = EBrewCmds.EBC_SYMB_BREW_TAP.AsString() + lastUser + EBrewCmds.EBC_BREW_TAP.AsString();
                RunShellCommand(addBrewTap, ct, EBrewStrings.SS_EMPTY_STRING.AsString(), HourInMilliseconds);
                    result = RunShellCommand(command, ct, EBrewStrings.SS_EMPTY_STRING.AsString(), HourInMilliseconds);
                }
                finally
                {
                    string updateBrewTap = EBrewCmds.EBC_SYMB_BREW_UPDATE.AsString();
                    RunShellCommand(updateBrewTap, ct, EBrewStrings.SS_EMPTY_STRING.AsString(), HourInMilliseconds);
                }
            }
            
            return (result.output, result.error, result.exitCode);
        }

        public (string output, string error, int exitCode) GetBrewVersion(CancellationToken ct = default)
        {
            // Returns the raw tuple from ExecuteBrewAsUser, so a missing brew or user appears as
            // exit code -1 with an error message.
            return ExecuteBrewAsUser(EBrewCmds.EBC_BREW_VESION.AsString(), ct);
        }

        /// <summary>
        /// Keeps only the characters that are valid in a Homebrew package name or search term
        /// </summary>
        private static string SanitizeBrewArgument(string value)
        {
            // Null and empty input both yield an empty string, so the brew command is then built
            // with no package name.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var builder = new StringBuilder(value.Length);
            foreach (char character in value)
            {
                // For example, "wget; rm" keeps w, g, e, t, r and m and drops the semicolon and
                // the space, giving "wgetrm"; characters outside ASCII are dropped too.
                if (char.IsAsciiLetterOrDigit(character) || "@._+-/".IndexOf(character) >= 0)
                    builder.Append(character);
            }
            return builder.ToString();
        }

        private string[] SplitBrewSearchLine(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
                return new string[0];

            // Double quotes count as separators along with the two line-break strings, so quoted
            // text is split into separate pieces. Every piece is trimmed, and pieces left empty
            // are removed.
            return result.Split([EBrewStrings.SS_NEWLINE.AsString(), EBrewStrings.SS_LINE_RETURN.AsString(), EBrewStrings.SS_DOUBLE_QUOTE.AsString()], 
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
        private string GetNameBySearchString(string[] splittedResult, string search)
        {
            foreach (var splittedLine in splittedResult)
            {
                // Returns the first line that starts with the search text, ignoring case, or an
                // empty string, which ExtractInstalledLastYear turns into 0.
                if (splittedLine.StartsWith(search, StringComparison.InvariantCultureIgnoreCase))
                {
                    return splittedLine;
                }
            }
            return EBrewStrings.SS_EMPTY_STRING.AsString();
        }

        private int ExtractInstalledLastYear(string result)
        {
            var match = System.Text.RegularExpressions.Regex.Match(result, EBrewPatterns.EBP_INSTALLED_LAST_YEAR.AsString());
            // Every SS_DOT occurrence is removed from capture group 1 before parsing.
            // NumberStyles.None accepts digits only, so a sign, a space or any other leftover
            // character makes the parse fail and the method return 0.
            if (match.Success && int.TryParse(match.Groups[1].Value.Replace(EBrewStrings.SS_DOT.AsString(), EBrewStrings.SS_EMPTY_STRING.AsString()), NumberStyles.None, CultureInfo.InvariantCulture, out int count))
                return count;

            return 0;
        }

        public SoftwareBrewDetail GetBrewDetail(string brewId, CancellationToken ct = default)
        {
            // Id is always set, so even when brew returns nothing the caller gets an object
            // carrying the requested id.
            var brewDetail = new SoftwareBrewDetail();
            brewDetail.Id = brewId;

            var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_SINFO.AsString() + SanitizeBrewArgument(brewId), ct).output;
            if (string.IsNullOrEmpty(result))
                return brewDetail;

            // Split the result into lines
            var lines = SplitBrewSearchLine(result);

            // Parse the first line (software name and version)
            if (lines.Length > 0)
            {
                // Name is the text before the first colon on the first line, once SS_TAP_BREW has
                // been removed; for "wget: stable" the name is "wget".
                string[] firstLine = lines[0].Replace(EBrewStrings.SS_TAP_BREW.AsString(), EBrewStrings.SS_EMPTY_STRING.AsString()).Split(':', StringSplitOptions.None);
                if (firstLine.Length > 0)
                {
                    brewDetail.Name = firstLine[0].Trim();
                }

                if (firstLine.Length > 1)
                {
                    // Only the part of the text after the first colon that comes before the first
                    // SS_DOT is kept as Version.
                    string[] versionInfo = firstLine[1].Split(EBrewStrings.SS_DOT.AsString(), StringSplitOptions.None);
                    brewDetail.Version = versionInfo[0].Trim();
                }


            }

            // Parse the second line (description)
            if (lines.Length > 1)
            {
                brewDetail.Description = lines[1].Trim();
            }

            // Mark as installed unless the formula is unknown
            brewDetail.IsInstalled = !result.Contains(EBrewCmds.EBC_ERR_NO_FORMULA.AsString(), StringComparison.InvariantCultureIgnoreCase);

            // Lines are matched by their start only, so the count comes from the first line that
            // begins with ESB_X_INSTALL.
            string installedLastYear = GetNameBySearchString(lines, ESoftwareBrewSearchs.ESB_X_INSTALL.AsString());
            brewDetail.InstalledLastYear = ExtractInstalledLastYear(installedLastYear);

            // When these regex lookups match, their values override the Name and Description taken
            // from the first two lines above.
            string tmpSearch = ExtractSubstring(result, ESoftwareBrewSearchs.ESB_INSTALLED.AsString());
            if (!string.IsNullOrWhiteSpace(tmpSearch))
                brewDetail.Name = tmpSearch;

            tmpSearch = ExtractSubstring(result, ESoftwareBrewSearchs.ESP_DESCRIPTION.AsString());
            if (!string.IsNullOrWhiteSpace(tmpSearch))
                brewDetail.Description = tmpSearch; 

            return brewDetail;
        }

        private static string ExtractSubstring(string fullString, string searchString)
        {
            // searchString is inserted into the pattern without escaping, so any regex
            // metacharacters in it act as pattern syntax.
            string pattern = EBrewStrings.SS_PATTERN_SEARCH.AsString() + searchString + EBrewStrings.SS_PATTERN_END.AsString();
            // Singleline lets the dot match newlines, so a capture can span several lines of brew
            // output; group 1 is trimmed, and null is returned when nothing matches.
            var match = System.Text.RegularExpressions.Regex.Match(fullString, pattern, System.Text.RegularExpressions.RegexOptions.Singleline);

            if (match.Success)
            {
                return match.Groups[1].Value.Trim();
            }

            return null;
        }


        public string[] GetBrewInstalledSoftware(CancellationToken ct = default)
        {

            var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_INTALLED_LIST.AsString(), ct);
            // Output and error are joined before splitting, so any line on the error stream also
            // appears as an entry in the returned list.
            return SplitBrewSearchLine(result.output + result.error);

        }

        public List<SoftwareBrewDetail> GetBrewOutdatedSoftware(CancellationToken ct = default)
        {
            var result = new List<SoftwareBrewDetail>();
            var data = this.ExecuteBrewAsUser(EBrewCmds.EBC_BREW_OUTDATED_LIST.AsString(), ct);
            var resultString = data.output + data.error;
            // Lines starting with either tap error prefix are removed so they are not parsed as
            // packages.
            var outdatedList = this.SplitBrewSearchLine(resultString).Where(x => !x.StartsWith(EBrewCmds.EBC_ERR_CHECK_TAPS.AsString()) && !x.StartsWith(EBrewCmds.EBC_ERR_DATABASE_TAPS.AsString())).ToArray();
            foreach (var outdated in outdatedList)
            {
                char[] delimiters = [' ', '(', ')', '<'];
                // For example, "wget (1.21) < 1.24" splits into "wget", "1.21" and "1.24", giving
                // Id wget, Version 1.21 and AvailableVersion 1.24. Lines with fewer than three
                // tokens are skipped.
                var outdatedDetails = outdated.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                if (outdatedDetails.Length >= 3)
                {
                    var softwareBrewDetail = new SoftwareBrewDetail
                    {
                        Id = outdatedDetails[0],
                        Version = outdatedDetails[1],
                        AvailableVersion = outdatedDetails[outdatedDetails.Length - 1]
                    };
                    result.Add(softwareBrewDetail);

                }
            }
            return result;
        }

        /// <summary>
        /// This makes one list call, one outdated call and then one info call per installed
        /// package, so N packages mean N+2 brew runs, each also running GetLastUser.
        /// </summary>
        public List<SoftwareBrewDetail> GetBrewInstalledSoftwareDetails(CancellationToken ct = default)
        {
            var details = new List<SoftwareBrewDetail>();
            var installedList = GetBrewInstalledSoftware(ct);
            var outdatedList = GetBrewOutdatedSoftware(ct);
            foreach (var software in installedList)
            {
                var detail = GetBrewDetail(software, ct);
                if (detail != null)
                {
                    foreach (var outdated in outdatedList)
                    {
                        // Ids are compared exactly, including case. On a match, Version is
                        // replaced by the one brew reports as outdated, and the scan stops at the
                        // first match.
                        if (outdated.Id == detail.Id)
                        {
                            detail.AvailableVersion = outdated.AvailableVersion;
                            detail.Version = outdated.Version;
                            break;
                        }
                    }
                    details.Add(detail);
                }
            }
            return details;
        }

        /// <summary>
        /// Dispose and reassignment are not synchronized with readers on other threads. The detail
        /// and search caches are left as they are.
        /// </summary>
        public static void ClearCache()
        {
            if (CacheInstalledSoftware != null)
            {
                CacheInstalledSoftware.Dispose();
                CacheInstalledSoftware = null;
            }
            CacheInstalledSoftware = new MemoryCache(EBrewCacheKeys.EBC_BREW_LIST.AsString(), config: null);
        }

        public List<SoftwareBrewDetail> GetBrewInstalledSoftwareDetailsWithCache(CancellationToken ct = default)
        {
            var cache = CacheInstalledSoftware.GetCacheItem(EBrewCacheKeys.EBC_BREW_LIST.AsString());
            if (cache != null)
                return cache.Value as List<SoftwareBrewDetail>;

            var installedSoftware = GetBrewInstalledSoftwareDetails(ct);
            // Empty lists are not cached, so a failed or empty listing runs the full N+2 commands
            // again on the next call.
            if (installedSoftware != null && installedSoftware.Count > 0)
                CacheInstalledSoftware.Add(EBrewCacheKeys.EBC_BREW_LIST.AsString(), installedSoftware, DateTimeOffset.Now.AddMinutes(MinutesInDay));
            return installedSoftware;
        }

        /// <summary>
        /// Cleans a list of Homebrew package names by removing "ok" and filtering out lines starting with "==>"
        /// </summary>
        /// <param name="output">Raw output from brew search command</param>
        /// <returns>List of clean package names</returns>
        private List<string> CleanBrewPackageNames(string output)
        {
            var cleanPackages = new List<string>();
            var lines = SplitBrewSearchLine(output);
            
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                
                // Skip lines starting with "==>"
                if (trimmedLine.StartsWith(EBrewPatterns.EBP_SKIP_LINE_START.AsString()))
                    continue;

                // After lines starting with EBP_SKIP_LINE_START are skipped, each remaining line
                // is split again by the EBP_SPLIT_IN_LINE regex, so one line can give several
                // names.
                var splitteds = System.Text.RegularExpressions.Regex.Split(trimmedLine, EBrewPatterns.EBP_SPLIT_IN_LINE.AsString());
                foreach (string splitted in splitteds)
                {
                // Process the content of the line
                var cleanedLine = splitted.Replace(EBrewStrings.SS_OK.AsString(), EBrewStrings.SS_EMPTY_STRING.AsString()).Trim();
                
                if (!string.IsNullOrEmpty(cleanedLine))
                {
                    cleanPackages.Add(cleanedLine);
                }
            }
            }
            
            return cleanPackages;
        }

        public List<string> GetBrewSearch(string search, CancellationToken ct = default)
        {
            // The sanitized term is used, so a term made only of removed characters becomes an
            // empty search.
            var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_SEARCH.AsString() + SanitizeBrewArgument(search) + EBrewCmds.EBC_SUFFIX_CMD.AsString(), ct);
            return CleanBrewPackageNames(result.output);
        }

        public List<SoftwareBrewDetail> GetBrewSearchDetails(string search, CancellationToken ct = default)
        {
            var details = new List<SoftwareBrewDetail>();
            var searchList = GetBrewSearch(search, ct);
            foreach (var software in searchList)
            {
                // Cancellation is checked only between packages. Each detail call gets
                // CancellationToken.None, so the info run in progress finishes or times out on its
                // own.
                if (ct.IsCancellationRequested)
                    break;
                details.Add(GetBrewDetail(software, CancellationToken.None));
            }
            // Sorted in descending order of InstalledLastYear; packages whose count could not be
            // parsed have 0 and end up last.
            details.Sort((x, y) => y.InstalledLastYear.CompareTo(x.InstalledLastYear));
            return details;
        }

        /// <summary>
        /// The raw, unsanitized term is the cache key, while GetBrewSearch runs on the sanitized
        /// form. The entries hold only the package name as Id and Name, with no info call made.
        /// </summary>
        public List<SoftwareBrewDetail> SearchSoftwareWithCache(string software, CancellationToken ct = default)
        {
            var cache = CacheInstalledSearchSoftware.GetCacheItem(software);
            if (cache != null)
                return cache.Value as List<SoftwareBrewDetail>;

            var searchResult = new List<SoftwareBrewDetail>();
            var softwareList = GetBrewSearch(software, ct);
            foreach (var soft in softwareList)
            {
                var detail = new SoftwareBrewDetail();
                detail.Id = soft;
                detail.Name = soft;
                searchResult.Add(detail);
            }

            if (searchResult != null && searchResult.Count > 0)
                CacheInstalledSearchSoftware.Add(software, searchResult, DateTimeOffset.Now.AddMinutes(MinutesInDay));
            return searchResult;
        }

        public SoftwareBrewDetail DetailSoftwareWithCache(string software, CancellationToken ct = default)
        {
            var cache = CacheInstalledDetailSoftware.GetCacheItem(software);
            if (cache != null)
                return cache.Value as SoftwareBrewDetail;

            // GetBrewDetail always returns an object, so a detail built from empty output,
            // carrying only its Id, is also cached for a day.
            var detail = GetBrewDetail(software, ct);
            if (detail != null)
                CacheInstalledDetailSoftware.Add(software, detail, DateTimeOffset.Now.AddMinutes(MinutesInDay));
            return detail;
        }

        public (string output, string error, int exitCode) BrewUninstallSoftware(string brewSoftId, CancellationToken ct = default)
        {
            // Concurrent install, uninstall and upgrade calls on the same instance run one after
            // another. ClearCache runs even when brew reports a failure.
            lock (this)
            {
                var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_SUNINSTALL.AsString() + SanitizeBrewArgument(brewSoftId), ct);
                ClearCache();
                return result;
            }
        }

        public (string output, string error, int exitCode) BrewInstallSoftware(string brewSoftId, CancellationToken ct = default)
        {
            lock (this)
            {
                var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_SINSTALL.AsString() + SanitizeBrewArgument(brewSoftId), ct);
                ClearCache();
                return result;
            }
        }

        public (string output, string error, int exitCode) BrewUpgradeSoftware(string brewSoftId, CancellationToken ct = default)
        {
            lock (this)
            {
                // The upgrade uses EBC_BREW_SUPDATE with the sanitized id, and the installed list
                // is rebuilt on the next cached query.
                var result = ExecuteBrewAsUser(EBrewCmds.EBC_BREW_SUPDATE.AsString() + SanitizeBrewArgument(brewSoftId), ct);
                ClearCache();
                return result;
            }
        }
    }
}
