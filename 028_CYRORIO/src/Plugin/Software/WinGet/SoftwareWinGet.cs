/*
 * Drives the winget command-line client. Each public operation builds an argument string, and
 * ExecWinGet finds winget.exe under the WindowsApps folder, runs it with redirected output, and
 * returns the exit code with filtered standard output and any standard error text. List, upgrade
 * and search tables are cut by column positions taken from their header line, with Substring
 * counting wide characters as two columns so the offsets stay aligned. Lists and found searches
 * stay for 24 hours in static MemoryCache instances shared by all instances, and install, upgrade
 * and uninstall clear the list cache. Whether a result is cached depends on the error string being
 * empty, not on the exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Text.Json;

using CYRORIO.Plugin.Software.WinGet;

namespace CYRORIO.Plugin.Software.WinGet
{
  //https://docs.microsoft.com/en-us/windows/package-manager/winget/

  public class SoftwareWinGet
  {
    /// <summary>
    /// Serves as the lock object in CheckAndUpgradeWinget, so only one thread at a time resolves
    /// the path and runs the one-time version check.
    /// </summary>
    private static Mutex MutUpdateWinget = new Mutex();
    /// <summary>
    /// Static cache for installed and upgradable package lists, shared by all instances and keyed
    /// by a list constant plus the source, e.g. "winget_updates" + "winget". ClearCache replaces
    /// it. The name constants are compile-time values, so declaring them further down does not
    /// matter.
    /// </summary>
    private static MemoryCache CacheWinget = new MemoryCache(CacheWinGetName);
    /// <summary>
    /// Search results keyed by the raw search text. Only found results are stored, and ClearCache
    /// leaves this cache alone.
    /// </summary>
    private static MemoryCache CacheWingetSearch = new MemoryCache(CacheWinGetSearch);
    /// <summary>
    /// Timeout for each single wait on a winget or PowerShell run: 3,600,000 ms is one hour.
    /// ExecWinGet applies it to the output read, the error read and WaitForExit separately, so one
    /// call can wait longer in total.
    /// </summary>
    public int WaitForExitMs { get; set; } = 3600000;
    private const string CacheWinGetSearch = "winget_search";
    private const string CacheWinGetName = "winget_software";
    private const string CacheUpdatesParam = "winget_updates";
    private const string CacheSoftwareListParam = "winget_list";
    /// <summary>
    /// Cache lifetime in minutes: 1440 minutes is 24 hours, set as an absolute expiry from the
    /// moment of insertion.
    /// </summary>
    private const int CacheSoftwareMin = 1440;

    public const string InstallSourceMsStore = "msstore";
    public const string InstallSourceWinGet = "winget";
    public const int ERROR_INSTALL_REBOOT_REQUIRED_TO_FINISH = -1978334967;
    /// <summary>
    /// CheckExists treats list output that contains this text as the package being absent.
    /// </summary>
    private const string NotFoundText = "No installed package found matching input criteria";
    /// <summary>
    /// When the output of Update or Install contains this text, their error is cleared so the call
    /// reads as a success.
    /// </summary>
    private const string NoUpdatesFoundText = "No available upgrade found";
    public SoftwareWinGet()
    {
    }

    /// <summary>
    /// Lists the DesktopAppInstaller folders under %ProgramW6432%\WindowsApps, sorts the names and
    /// tries them from last to first, so the highest-sorting folder that holds winget.exe wins.
    /// With no matching folder, the path is the bare name winget.exe and the error is empty. With
    /// folders but no exe, the path is empty and the error lists every path tried.
    /// </summary>
    private void GetWinGetPath(out string strWinGetPath, out string error)
    {
      string appsPath = Environment.ExpandEnvironmentVariables("%ProgramW6432%") + @"\WindowsApps";
      string winGetFolder = @"Microsoft.DesktopAppInstaller_*_x64__8wekyb3d8bbwe";

      //если не удасться получить версию winget
      string strWinGetExe = @"winget.exe";

      string strWinGetDir = string.Empty;
      // Default when no folder matches: the bare executable name, with no error.
      strWinGetPath = strWinGetExe;
      error = string.Empty;

      try
      {
        string[] winDirs = System.IO.Directory.GetDirectories(appsPath, winGetFolder, SearchOption.TopDirectoryOnly);
        if (winDirs.Length > 0)
        {
          List<string> winUpdateList = winDirs.ToList();
          winUpdateList.Sort();
          for (int i = winUpdateList.Count - 1; i >= 0; i--)
          {
            strWinGetDir = winUpdateList[i];
            strWinGetPath = strWinGetDir + @"\" + strWinGetExe;
            if (!System.IO.File.Exists(strWinGetPath))
            {
              // Each folder without the exe appends a line and clears the path. If none has it,
              // the method ends with an empty path and the full list of misses.
              error += Environment.NewLine + "Winget not found in: " + strWinGetPath;
              strWinGetPath = string.Empty;
            }
            else
            {
              // A hit discards the misses gathered from higher-sorting folders.
              error = string.Empty;
              break;
            }
          }
        };
      }
      catch (Exception ex)
      {
        // The path keeps whatever it held when the exception was thrown, but the non-empty error
        // makes ExecWinGet return -1 without running anything.
        error += Environment.NewLine + ex.Message;
      }
    }

    /// <summary>
    /// Deletes every double quote and any trailing backslashes, then wraps the value in quotes.
    /// This way the value stays one argument and cannot close the quoting early; under Windows
    /// argument rules, a backslash before the closing quote would escape it. Example: C:\temp\
    /// becomes "C:\temp", and null becomes an empty pair of quotes.
    /// </summary>
    private static string QuoteArgument(string value)
    {
      string cleaned = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
      return "\"" + cleaned + "\"";
    }

    /// <summary>
    /// Starts the process with no window and both streams redirected as UTF-8, then ties the token
    /// to Kill so that cancelling ends the process. The caller reads the streams and ends the
    /// returned process itself.
    /// </summary>
    private Process StartProcess(string exePath, string arguments, CancellationToken ct)
    {
      Process pProcess = new Process();
      pProcess.StartInfo.FileName = exePath;
      if (Environment.OSVersion.Version.Major >= 6)
      {
        pProcess.StartInfo.Verb = "runas";
      }

      pProcess.StartInfo.Arguments = arguments;
      pProcess.StartInfo.CreateNoWindow = true;
      pProcess.StartInfo.RedirectStandardOutput = true;
      pProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
      pProcess.StartInfo.RedirectStandardError = true;
      pProcess.StartInfo.StandardErrorEncoding = Encoding.UTF8;

      pProcess.Start();

      // The callback is registered after Start, so there is always a started process to kill. If
      // the token is already cancelled, the callback runs at once, and any Kill failure is
      // swallowed.
      ct.Register(() =>
      {
        try
        {
          pProcess.Kill();
        }
        catch
        {
        }
      });

      return pProcess;
    }

    /// <summary>
    /// Static, so the version check and any self-update happen once per process. Later calls only
    /// return VersionCheckedResult.
    /// </summary>
    private static bool VersionChecked = false;
    private static bool VersionCheckedResult = false;

    /// <summary>
    /// Returns the first line printed by winget --version, then kills the process tree. Any
    /// exception yields an empty string and an empty output stream yields null, so callers test
    /// with IsNullOrEmpty.
    /// </summary>
    private string GetWinGetVersion(string winGetPath, CancellationToken ct)
    {
      string version = string.Empty;
      try
      {
        string updateCmd = @" --version";
        Process process = this.StartProcess(winGetPath, updateCmd, ct);
        version = process.StandardOutput.ReadLine();
        process.Kill(true);
      }
      catch
      {
      }

      return version;
    }

    /// <summary>
    /// Resolves the path on every call, but only the first call checks the version. A version below
    /// 1.6, or a missing one when installIfNotFound is set, triggers a PowerShell Add-AppxPackage
    /// install. Output that does not start with 'v' leaves false without any install. After an
    /// install, the result is true if winget then reports any version starting with 'v'. An
    /// exception also leaves false, and that outcome is never recomputed.
    /// </summary>
    private bool CheckAndUpgradeWinget(bool installIfNotFound, out string winGetPath, out string error, CancellationToken ct)
    {
      lock (MutUpdateWinget)
      {
        this.GetWinGetPath(out winGetPath, out error);
        if (VersionChecked)
        {
          return VersionCheckedResult;
        }

        // Set before the work starts, so a failure inside still counts as checked. Threads waiting
        // on the lock then get the stored result.
        VersionChecked = true;
        VersionCheckedResult = false;
        try
        {
          string version = GetWinGetVersion(winGetPath, ct);
          bool needUpdate = false;
          if (string.IsNullOrEmpty(version))
          {
            if (installIfNotFound)
            {
              needUpdate = true;
            }
          }
          else if (version[0] == 'v')
          {
            // Example: "v1.5.1881" splits into {1, 5, 1881}, and iVer1 = 1 with iVer2 = 5 is below
            // 1.6, so an update is needed; "v1.6.2771" is accepted. A version with no dot makes
            // vs[1] throw, and the catch turns that into false.
            string[] vs = version.Substring(1).Split('.');
            int iVer1 = Convert.ToInt32(vs[0]);
            int iVer2 = Convert.ToInt32(vs[1]);

            if (iVer1 <= 0 || (iVer1 == 1 && iVer2 < 6))
            {
              needUpdate = true;
            }
            else
            {
              VersionCheckedResult = true;
            }
          }

          //если версия < 1.6 или не нашли winget.exe - обновить
          if (needUpdate)
          {
            string updateCmd = @" -command ""Add-AppxPackage -Path 'https://github.com/microsoft/winget-cli/releases/latest/download/Microsoft.DesktopAppInstaller_8wekyb3d8bbwe.msixbundle'""";
            Process process = this.StartProcess("powershell.exe", updateCmd, ct);
            // Waits up to WaitForExitMs for the install, then kills the PowerShell tree whether or
            // not it finished.
            process.WaitForExit(WaitForExitMs);
            process.Kill(true);

            //обновить версию
            GetWinGetPath(out winGetPath, out error);

            //проверка на то что обновился
            version = GetWinGetVersion(winGetPath, ct);
            // Trim drops leading whitespace so the 'v' test sees the real first character. The
            // number itself is not compared again.
            if (!string.IsNullOrEmpty(version))
            {
              version = version.Trim();
              if (version[0] == 'v')
              {
                VersionCheckedResult = true;
              }
            }
          }
        }
        catch
        {
        }
      }

      return VersionCheckedResult;
    }

    /// <summary>
    /// Reduces raw winget output to table and message lines. It drops lines containing %, ▒ or █
    /// (progress bars), lone spinner characters - / \ |, dash separator lines, the upgrade-count
    /// and unknown-version summaries, and the source-update failure notice. The lines kept are
    /// joined with Environment.NewLine.
    /// </summary>
    private string ParceExeOutput(string resOutput)
    {
      string result = string.Empty;
      if (!string.IsNullOrEmpty(resOutput))
      {
        // Splitting on both \r and \n turns each CRLF into an extra empty entry, which the checks
        // below skip.
        string[] outputLines = resOutput.Split(new char[] { '\r', '\n' });
        foreach (string line in outputLines)
        {
          if (!string.IsNullOrEmpty(line) && !line.Contains("%") && !line.Contains("▒") && !line.Contains("█"))
          {
            // The trimmed copy is used only for the tests. The untrimmed line is the one kept, so
            // its column offsets still match the header line's.
            string uLine = line.Trim();
            if (!string.IsNullOrEmpty(uLine) && !uLine.Equals("-") && !uLine.Equals("/") &&
              !uLine.Equals(@"\") && !uLine.Equals("|") &&
              !uLine.Contains("upgrades available.", StringComparison.InvariantCultureIgnoreCase) &&
              !uLine.Contains("package(s) have version numbers that cannot be determined.", StringComparison.InvariantCultureIgnoreCase) &&
              !uLine.Contains("---------------", StringComparison.InvariantCultureIgnoreCase) &&
              !uLine.Contains("Failed in attempting to update the source: winget", StringComparison.InvariantCultureIgnoreCase)
              )
            {
              string esLine = line;
              try
              {
                esLine = Regex.Unescape(line);
              }
              catch
              {
              }

              if (!string.IsNullOrEmpty(result))
              {
                result += Environment.NewLine;
              }

              result += esLine;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Adds --accept-source-agreements, runs winget and returns its exit code, with filtered stdout
    /// in result and the stderr text plus an exit-code note in error. It returns -1 when the path
    /// lookup reported an error. A timeout, or an exception before the exit code is read, returns 0
    /// with only error set, which is why callers here check error rather than the code.
    /// </summary>
    private int ExecWinGet(string arguments, out string result, out string error, CancellationToken ct)
    {
      result = string.Empty;
      error = string.Empty;

      int exitCode = 0;
      try
      {
        string winGetPath;
        string pathError;
        this.GetWinGetPath(out winGetPath, out pathError);
        if (!string.IsNullOrEmpty(pathError))
        {
          // Any lookup error is treated as winget being unavailable, and the lookup's own messages
          // are appended.
          error = "WinGet is not supported on this OS";
          if (!string.IsNullOrEmpty(pathError))
          {
            error = error + pathError;
          }

          return -1;
        }

        arguments += " --accept-source-agreements";

        Process pProcess = this.StartProcess(winGetPath, arguments, ct);
        // Stdout is read to the end before stderr is read. Cancelling the token makes Wait throw
        // OperationCanceledException, which the catch below records; by then StartProcess's
        // registration has already killed the process.
        Task<string> readOutputT = pProcess.StandardOutput.ReadToEndAsync();
        if (readOutputT.Wait(WaitForExitMs, ct))
        {
          result += ParceExeOutput(readOutputT.Result);
          Task<string> readErrT = pProcess.StandardError.ReadToEndAsync();
          if (readErrT.Wait(WaitForExitMs, ct))
          {
            error += readErrT.Result;
          }

          // The streams can close just before the process is reaped; ExitCode throws until then.
          pProcess.WaitForExit(WaitForExitMs);
          exitCode = pProcess.ExitCode;

          if (exitCode != 0)
          {
            if (!string.IsNullOrEmpty(error))
            {
              error += Environment.NewLine;
            }

            // Hex with at least four digits: exit code 1 prints 0001, and a negative code such as
            // -1 prints all eight digits, FFFFFFFF.
            error += "Winget ExitCode: " + exitCode.ToString("X4");
          }
        }
        else
        {
          // A timeout drops the output and replaces any earlier error text, while exitCode stays
          // 0.
          error = "Winget execute timeout: " + arguments;
        }
        // Ends the winget process tree on every path that does not throw, including after a
        // timeout.
        pProcess.Kill(true);
      }
      catch (Exception e)
      {
        // The exception text is appended after a newline, so any stderr already collected is kept.
        error += Environment.NewLine + "Execute Winget error: " + e.Message;
      }

      return exitCode;
    }

    /// <summary>
    /// Lists available upgrades for the source, including packages whose installed version is
    /// unknown. GetSoftwaresList hands this text to ParseSoftwareList.
    /// </summary>
    public int GetUpdates(string source, out string result, out string error, CancellationToken ct)
    {
      string arguments = "upgrade --include-unknown --force --source " + QuoteArgument(source);
      int errorLevel = ExecWinGet(arguments, out result, out error, ct);
      return errorLevel;
    }

    //Name без многоточия вконце и уджеина
    private bool CheckNameFull(string name)
    {
      // False for empty input, or when the trimmed name ends in the ellipsis character, meaning
      // the table cell was shortened.
      if (string.IsNullOrEmpty(name))
      {
        return false;
      }


      string nameU = name.Trim();
      if (nameU.Length > 0)
      {
        //8230 (…)
        if (nameU[nameU.Length - 1] == (char)8230)
        {
          return false;
        }
      }

      return true;
    }

    private string PrepareStr(string s)
    {
      // Null or empty gives an empty string. Otherwise the value is trimmed, one trailing ellipsis
      // is dropped and the rest is trimmed again: "Long Name …" becomes "Long Name".
      if (string.IsNullOrEmpty(s))
      {
        return string.Empty;
      }

      string sU = s.Trim();
      if (sU.Length > 0)
      {
        //8230 (…)
        if (sU[sU.Length - 1] == (char)8230)
        {
          sU = sU.Substring(0, sU.Length - 1).Trim();
        }
      }

      return sU;
    }

    private bool ExcludeHotFixAndUpdate(string name)
    {
      // True for empty names and for any name containing hotfix or update in any letter case, e.g.
      // "Security Update 3".
      if (string.IsNullOrEmpty(name))
      {
        return true;
      }

      if (name.Contains("hotfix", StringComparison.InvariantCultureIgnoreCase) ||
        name.Contains("update", StringComparison.InvariantCultureIgnoreCase))
      {
        return true;
      }

      return false;
    }

    private int SearchIndexId(string s)
    {
      // Finds where the Id column starts in the header line: first SearchId, then Id, both
      // ignoring case. If neither appears, it uses the start of the second space-separated word.
      // -1 means not found.
      int i = s.IndexOf("SearchId", StringComparison.InvariantCultureIgnoreCase);
      if (i < 0)
      {
        i = s.IndexOf("Id", StringComparison.InvariantCultureIgnoreCase);
      }

      if (i < 0)
      {
        string[] hs = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (hs.Length >= 2)
        {
          //пропускаем 1 столбец
          i = s.IndexOf(hs[1], StringComparison.InvariantCultureIgnoreCase);
        }
      };

      return i;
    }

    private int SearchIndexVersion(string s)
    {
      // Same scheme for the Version column, falling back to the third word.
      int i = s.IndexOf("SearchVersion", StringComparison.InvariantCultureIgnoreCase);
      if (i < 0)
      {
        i = s.IndexOf("Version", StringComparison.InvariantCultureIgnoreCase);
      }

      if (i < 0)
      {
        string[] hs = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (hs.Length >= 3)
        {
          i = s.IndexOf(hs[2], StringComparison.InvariantCultureIgnoreCase);
        }
      };

      return i;
    }

    private int SearchIndexAvailable(string s)
    {
      // Same scheme for the Available column, falling back to the fourth word.
      int i = s.IndexOf("AvailableHeader", StringComparison.InvariantCultureIgnoreCase);
      if (i < 0)
      {
        i = s.IndexOf("Available", StringComparison.InvariantCultureIgnoreCase);
      }

      if (i < 0)
      {
        string[] hs = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (hs.Length >= 4)
        {
          i = s.IndexOf(hs[3], StringComparison.InvariantCultureIgnoreCase);
        }
      };

      return i;
    }

    private int SearchIndexMatch(string s)
    {
      // Finds the Match column of search output. The fallback also takes the fourth word, the
      // column after Version.
      int i = s.IndexOf("Match", StringComparison.InvariantCultureIgnoreCase);
      if (i < 0)
      {
        string[] hs = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (hs.Length >= 4)
        {
          i = s.IndexOf(hs[3], StringComparison.InvariantCultureIgnoreCase);
        }
      };

      return i;
    }

    /// <summary>
    /// Cuts the list or upgrade table by fixed columns. The first non-blank line is the header and
    /// sets where Id, Version and, if present, Available start; Name always starts at 0. Each later
    /// line is cut at those positions, and a line that throws while being cut is skipped. An empty
    /// list results when the header lacks Id or Version, when Id starts at 0 or 1, when Version is
    /// not after Id, or when Available is not after Version.
    /// </summary>
    private List<SoftwareWinGetInfo> ParseSoftwareList(string softwareStr, string source)
    {
      List<SoftwareWinGetInfo> softwaresList = new List<SoftwareWinGetInfo>();

      string[] hs = softwareStr.Split(new char[] { '\r', '\n' });

      //0 имя
      //1 id
      //2 версия
      //3 доступная версия

      bool isHead = true;
      int iNameIndex = 0;
      int iIdIndex = 0;
      int iVerIndex = 0;
      int iAvalIndex = 0;
      bool upgradeDetected = false;

      foreach (string hl in hs)
      {
        if (!string.IsNullOrEmpty(hl.Trim()))
        {
          if (isHead)
          {
            isHead = false;
            iIdIndex = SearchIndexId(hl);
            iVerIndex = SearchIndexVersion(hl);
            iAvalIndex = SearchIndexAvailable(hl);

            // Example: the header "Name   Id      Version" gives Id at 7 and Version at 15. Id
            // must start at 2 or later, and Version at least two columns after Id, so every cut
            // length is positive.
            if (iIdIndex < 0 || iVerIndex < 0 || (iIdIndex - iNameIndex - 1 <= 0) || (iVerIndex - iIdIndex - 1 <= 0))
            {
              break;
            }

            //нет заголовка Available
            if (iAvalIndex < 0)
            {
              // With no Available column the header is still accepted, and each row's Version runs
              // to the end of the line.
              continue;
            }
            upgradeDetected = true;
            if ((iAvalIndex - iVerIndex - 1) > 0)
            {
              continue;
            }
            else
            {
              break;
            }
          }
          try
          {
            SoftwareWinGetInfo swi = new SoftwareWinGetInfo();
            // Each cut ends one column before the next header position, which drops the separating
            // space. With Id at 7 and Version at 15, the row "Foo    Foo.Bar 1.2" gives Name from
            // columns 0–5 (trimmed to Foo), Id from columns 7–13 (Foo.Bar) and Version from column
            // 15 (1.2).
            string name = this.Substring(hl, iNameIndex, iIdIndex - iNameIndex - 1);
            // NameFull is judged on the raw cut, before PrepareStr strips the ellipsis.
            swi.NameFull = this.CheckNameFull(name);
            swi.Name = this.PrepareStr(name);
            swi.Id = this.PrepareStr(this.Substring(hl, iIdIndex, iVerIndex - iIdIndex - 1));
            if (upgradeDetected)
            {
              swi.Version = this.PrepareStr(this.Substring(hl, iVerIndex, iAvalIndex - iVerIndex - 1));
              // Everything from the Available position to the end of the line goes into Available.
              swi.Available = this.PrepareStr(this.Substring(hl, iAvalIndex));
            }
            else
            {
              swi.Version = this.PrepareStr(this.Substring(hl, iVerIndex));
              swi.Available = string.Empty;
            }
            // Every row is tagged with the requested source, not with a value read from the table.
            swi.Source = source;

            softwaresList.Add(swi);
          }
          catch
          {
          }
        }
      }

      return softwaresList;
    }

    //Есть юникод символ - нелья отдавить SubString по байтам

    private bool IsUnicode(string value)
    {
      // The ASCII encoding turns each non-ASCII char into one replacement byte, while UTF-8 needs
      // two or more bytes, so the counts differ when such a char is present: "é" gives 1 against
      // 2, so the result is true.
      int asciiBytesCount = System.Text.Encoding.ASCII.GetByteCount(value);
      int unicodeBytesCount = System.Text.Encoding.UTF8.GetByteCount(value);
      if (asciiBytesCount != unicodeBytesCount)
      {
        return true;
      }
      return false;
    }

    private string Substring(string value, int startIndex, int length = -1)
    {
      //length - кол-во байт

      if (string.IsNullOrEmpty(value))
      {
        return string.Empty;
      }

      if (startIndex < 0)
      {
        startIndex = 0;
      }

      string str = string.Empty;
      int curIndex = 0;

      foreach (char c in value)
      {
        if (curIndex >= startIndex)
        {
          if (length >= 0)
          {
            if (curIndex >= startIndex + length)
            {
              break;
            }
          }

          str += c.ToString();
        }

        int cBytes = System.Text.Encoding.UTF8.GetByteCount(c.ToString());
        if (cBytes > 2)
        {
          curIndex += 2;
        }
        else
        {
          curIndex += 1;
        }
      }

      return str;
    }

    private void ParseSearchList(string softwareStr, bool onlyFirst, out List<SoftwareWinGetSearchInfo> softwareList)
    {
      // Uses the same column scheme as ParseSoftwareList on search output, with Match as the
      // optional fourth column. Here the header is handled in the if branch and the rows in the
      // else branch. onlyFirst stops after the first row that parses.
      softwareList = new List<SoftwareWinGetSearchInfo>();

      string[] hs = softwareStr.Split(new char[] { '\r', '\n' });

      //0 имя
      //1 id
      //2 версия
      //3 match

      bool isHead = true;
      int iNameIndex = 0;
      int iIdIndex = 0;
      int iVerIndex = 0;
      int iMatchIndex = 0;
      bool matchDetected = false;

      foreach (string hl in hs)
      {
        if (!string.IsNullOrEmpty(hl.Trim()))
        {
          if (isHead)
          {
            isHead = false;
            iIdIndex = this.SearchIndexId(hl);
            iVerIndex = this.SearchIndexVersion(hl);
            iMatchIndex = this.SearchIndexMatch(hl);
            if (iIdIndex < 0 || iVerIndex < 0 || (iIdIndex - iNameIndex - 1 <= 0) || (iVerIndex - iIdIndex - 1 <= 0))
            {
              break;
            }

            if(iMatchIndex >= 0)
            {
              matchDetected = true;
              // Returns instead of breaking, leaving softwareList as the empty list created above.
              if ((iMatchIndex - iVerIndex - 1) <= 0)
                return;
            }
          }
          else
          {
            try
            {
              SoftwareWinGetSearchInfo swi = new SoftwareWinGetSearchInfo();
              swi.Name = this.PrepareStr(Substring(hl, iNameIndex, iIdIndex - iNameIndex - 1));
              swi.Id = this.PrepareStr(this.Substring(hl, iIdIndex, iVerIndex - iIdIndex - 1));
              if(matchDetected)
              {
                swi.Version = this.PrepareStr(this.Substring(hl, iVerIndex, iMatchIndex - iVerIndex - 1));
                swi.SearchMatch = this.PrepareStr(this.Substring(hl, iMatchIndex));
              }
              else
              {
                swi.Version = this.PrepareStr(this.Substring(hl, iVerIndex));
                swi.SearchMatch = string.Empty;
              }

              softwareList.Add(swi);

              if (onlyFirst)
              {
                break;
              }
            }
            catch
            {
            }
          }
        }
      }
    }

    private string ParseShowAttribute(string str, string attribute)
    {
      // Finds the first line that, once trimmed, starts with the attribute name, a colon and a
      // space, ignoring case, and returns the rest of it. For "Version", the line "  Version:
      // 1.2.3" gives "1.2.3". A value spread over several lines yields only its first line, and no
      // match gives an empty string.
      if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(attribute))
      {
        return string.Empty;
      }

      string result = string.Empty;
      string[] hs = str.Split(new char[] { '\r', '\n' });
      foreach (string line in hs)
      {
        string uLine = line.Trim();
        if (!string.IsNullOrEmpty(uLine) && uLine.StartsWith(attribute + ": ", StringComparison.InvariantCultureIgnoreCase))
        {
          result = uLine.Substring(attribute.Length + 2);
          break;
        }
      }

      return result;
    }

    public void GetUpdatesList(string source, out List<SoftwareWinGetInfo> updateList, out string error, CancellationToken ct)
    {
      this.GetSoftwaresList(source, out updateList, out error, ct, true);
    }

    public void GetSoftwaresList(string source, out List<SoftwareWinGetInfo> softwareList, out string error, CancellationToken ct, bool onlyUpdates = false)
    {
      // Runs upgrade or list for the source and parses the table. The table is parsed even when
      // error is set, so a failed run usually gives an empty or partial list alongside the error.
      string resList;
      if (onlyUpdates)
      {
        GetUpdates(source, out resList, out error, ct);
      }
      else
      {
        this.ListAll(source, out resList, out error, ct);
      }

      softwareList = ParseSoftwareList(resList, source);
    }

    public static void ClearCache()
    {
      // Replaces the list cache with an empty one; disposing the old instance drops every list
      // entry at once. The search cache is kept.
      if (CacheWinget != null)
      {
        CacheWinget.Dispose();
        CacheWinget = null;
      }

      CacheWinget = new MemoryCache(CacheWinGetName);
    }

    public void GetUpdatesListWithCache(string source, out List<SoftwareWinGetInfo> updateList, out string error, CancellationToken ct)
    {
      // Serves upgrade lists from the 24-hour cache under "winget_updates" + source, e.g.
      // winget_updateswinget. A miss runs winget and stores the list only if error is empty. A hit
      // returns the stored list object itself, so changes a caller makes show up in later hits.
      updateList = new List<SoftwareWinGetInfo>();
      error = string.Empty;

      CacheItem cItem = CacheWinget.GetCacheItem(CacheUpdatesParam + source);
      if (cItem != null)
      {
        updateList = cItem.Value as List<SoftwareWinGetInfo>;
        return;
      }

      GetUpdatesList(source, out updateList, out error, ct);
      if (string.IsNullOrEmpty(error))
      {
        CacheWinget.Add(CacheUpdatesParam + source, updateList, DateTimeOffset.Now.AddMinutes(CacheSoftwareMin));
      }
    }

    //если не удалсь получить результат - не ставить в кеш
    public void GetSoftwareListWithCache(string source, out List<SoftwareWinGetInfo> softwareList, out string error, CancellationToken ct)
    {
      softwareList = new List<SoftwareWinGetInfo>();
      error = string.Empty;

      // Key is winget_list + source, so it never collides with the upgrade entry for the same
      // source.
      CacheItem cItem = CacheWinget.GetCacheItem(CacheSoftwareListParam + source);
      if (cItem != null)
      {
        softwareList = cItem.Value as List<SoftwareWinGetInfo>;
        return;
      }

      GetSoftwaresList(source, out softwareList, out error, ct, false);
      if (string.IsNullOrEmpty(error))
      {
        CacheWinget.Add(CacheSoftwareListParam + source, softwareList, DateTimeOffset.Now.AddMinutes(CacheSoftwareMin));
      }
    }

    public int Update(string id, out string result, out string error, CancellationToken ct)
    {
      // Upgrades one package by id without prompts. Output containing the no-upgrade text clears
      // error, but the exit code is returned unchanged. The list cache is cleared in every case so
      // later listings run winget again.
      string install = @"upgrade " + QuoteArgument(id) + @" --disable-interactivity --force --accept-package-agreements";
      int errorLevel = ExecWinGet(install, out result, out error, ct);
      if (!string.IsNullOrEmpty(result) && result.Contains(SoftwareWinGet.NoUpdatesFoundText, StringComparison.InvariantCultureIgnoreCase))
      {
        error = string.Empty;
      }

      ClearCache();
      return errorLevel;
    }

    public int Install(string id, string source, out string result, out string error, CancellationToken ct)
    {
      // Installs silently and machine-wide from the given source, with the same error handling and
      // cache clearing as Update.
      string install = @"install " + QuoteArgument(id) + @" --silent --disable-interactivity --force --accept-package-agreements --scope machine --source " + QuoteArgument(source);
      int errorLevel = ExecWinGet(install, out result, out error, ct);
      if (!string.IsNullOrEmpty(result) && result.Contains(SoftwareWinGet.NoUpdatesFoundText, StringComparison.InvariantCultureIgnoreCase))
      {
        error = string.Empty;
      }

      ClearCache();
      return errorLevel;
    }

    public int Uninstall(string id, out string result, out string error, CancellationToken ct)
    {
      // Uninstall takes no source. The list cache is cleared afterwards.
      string install = @"uninstall " + QuoteArgument(id) + @" --silent --force";
      int errorLevel = ExecWinGet(install, out result, out error, ct);
      ClearCache();
      return errorLevel;
    }

    public void List(string id, string source, out string result, out string error, CancellationToken ct)
    {
      // Lists the installed packages matching the id for the source. CheckExists reads this
      // output.
      string install = @"list " + QuoteArgument(id) + @" --source " + QuoteArgument(source);
      this.ExecWinGet(install, out result, out error, ct);
    }

    public void ListAll(string source, out string result, out string error, CancellationToken ct)
    {
      string install = @"list --source " + QuoteArgument(source);
      this.ExecWinGet(install, out result, out error, ct);
    }

    public SoftwareWinGetSearchInfo Search(string search, string source, CancellationToken ct)
    {
      // Runs winget search and returns one pick. It takes the first row whose Name contains the
      // search text, or contains it once spaces and hyphens are removed from both; otherwise it
      // takes the first row. Example: "note pad" becomes "notepad", which "My Note Pad", stripped
      // to "MyNotePad", contains when case is ignored.
      SoftwareWinGetSearchInfo res = new SoftwareWinGetSearchInfo();
      res.SearchText = search;
      res.Found = false;
      res.SearchError = string.Empty;

      string sOut, sErr;
      //В поиске winget не ищет название разделенное пробелом thunderbir d
      string list = @"search " + QuoteArgument(search) + @" --source " + QuoteArgument(source);
      res.ExitCode = this.ExecWinGet(list, out sOut, out sErr, ct);
      // Any stderr text counts as failure: Found stays false and SearchError holds both streams.
      if (!string.IsNullOrEmpty(sErr))
      {
        res.SearchError = sOut + " " + sErr;
        return res;
      }

      try
      {
        // A header that fails validation, or no rows, leaves the list empty and Found false, with
        // no error.
        ParseSearchList(sOut, false, out List<SoftwareWinGetSearchInfo> wList);
        if (wList != null)
        {
          if (wList.Count > 0)
          {
            SoftwareWinGetSearchInfo wGetInfo = wList[0];
            string srcSpaceLess = search.Replace(" ", "").Replace("-", "");
            foreach (SoftwareWinGetSearchInfo wSearch in wList)
            {
              string nSpaceLess = wSearch.Name.Replace(" ", "").Replace("-", "");
              if (wSearch.Name.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                nSpaceLess.Contains(srcSpaceLess, StringComparison.OrdinalIgnoreCase))
              {
                wGetInfo = wSearch;
                break;
              }
            }

            res.Name = wGetInfo.Name;
            res.Id = wGetInfo.Id;
            res.Version = wGetInfo.Version;
            res.SearchMatch = wGetInfo.SearchMatch;
            res.Found = true;

            //Получить Publisher
            string show = @"show " + QuoteArgument(res.Id) + @" --source " + QuoteArgument(source);
            // A second winget run, show, supplies Publisher. Its error text is ignored, Publisher
            // is empty when no such line is found, and ExitCode still comes from the search run.
            this.ExecWinGet(show, out sOut, out sErr, ct);
            res.Publisher = ParseShowAttribute(sOut, "Publisher");
          }
        }
      }
      catch
      {
        res.SearchError = "Can not parse: " + Environment.NewLine + sOut;
      }

      return res;
    }

    /// <summary>
    /// Reads "winget show": the "Found Name [Id]" line and the Version, Publisher and Description fields.
    /// </summary>
    public SoftwareWinGetDetailInfo Detail(string id, string source, CancellationToken ct)
    {
      SoftwareWinGetDetailInfo res = new SoftwareWinGetDetailInfo { SearchText = id };
      string show = @"show " + QuoteArgument(id) + @" --source " + QuoteArgument(source);
      this.ExecWinGet(show, out string sOut, out string sErr, ct);
      // Matches a line such as "Found Some App [Vendor.App]": group 1 is the name and group 2 the
      // id. Multiline lets ^ and $ match on any output line.
      Match found = Regex.Match(sOut ?? string.Empty, @"^Found (.+) \[(.+)\]\s*$", RegexOptions.Multiline);
      // Found needs both an empty stderr and the Found line. Otherwise every field other than
      // SearchText stays unset.
      res.Found = string.IsNullOrEmpty(sErr) && found.Success;
      if (res.Found)
      {
        res.Name = found.Groups[1].Value.Trim();
        res.Id = found.Groups[2].Value.Trim();
        res.Version = ParseShowAttribute(sOut, "Version");
        res.Publisher = ParseShowAttribute(sOut, "Publisher");
        res.Description = ParseShowAttribute(sOut, "Description");
      }

      return res;
    }

    public bool CheckExists(string id, string source, CancellationToken ct)
    {
      string res;
      // True only when the list output is non-empty, stderr is empty, the not-found text is
      // absent, and the output contains the id as an exact, case-sensitive substring. For example,
      // "Foo.Bar" is not found in output that prints "foo.bar".
      string err = string.Empty;

      this.List(id, source, out res, out err, ct);

      if (string.IsNullOrEmpty(res))
      {
        return false;
      }

      if (!string.IsNullOrEmpty(err))
      {
        return false;
      }

      if (res.Contains(NotFoundText, StringComparison.CurrentCultureIgnoreCase))
      {
        return false;
      }

      if (res.Contains(id))
      {
        return true;
      }

      return false;
    }

    public int InstallOrUpgradeToLastVersion(string id, string source, out string result, out string error, CancellationToken ct)
    {
      // For an id without a dot, the doubled form is tried first, e.g. "foo" becomes "foo.foo",
      // and whichever form is installed gets upgraded. If neither is installed, a dotless id is
      // installed in its doubled form and a dotted id as given. An exception returns -1 with its
      // message.
      result = string.Empty;
      error = string.Empty;

      int errorLevel = 0;

      try
      {
        string fullId = id + "." + id;
        bool upgradeSecond = false;
        bool upgradeFirst = false;
        if (!id.Contains("."))
        {
          //firefox --> firefox.firefox
          upgradeSecond = CheckExists(fullId, source, ct);
        }

        if (!upgradeSecond)
        {
          upgradeFirst = CheckExists(id, source, ct);
        }

        if (upgradeFirst || upgradeSecond)
        {
          if (upgradeSecond)
          {
            errorLevel = Update(fullId, out result, out error, ct);
          }
          else if (upgradeFirst)
          {
            errorLevel = Update(id, out result, out error, ct);
          }
        }
        else
        {
          if (!id.Contains("."))
          {
            errorLevel = Install(fullId, source, out result, out error, ct);
          }
          else
          {
            errorLevel = Install(id, source, out result, out error, ct);
          }
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
        errorLevel = -1;
      }

      return errorLevel;
    }

    //Update
    public int UpgradeToLastVersion(string id, string source, out string result, out string error, CancellationToken ct)
    {
      // Uses the same lookup as InstallOrUpgradeToLastVersion but never installs: a package found
      // in neither form returns 0 with a message in result. An exception sets error but still
      // returns 0.
      result = string.Empty;
      error = string.Empty;

      int errorLevel = 0;

      try
      {
        string fullId = id + "." + id;
        bool upgradeSecond = false;
        bool upgradeFirst = false;
        if (!id.Contains("."))
        {
          //firefox --> firefox.firefox
          upgradeSecond = CheckExists(fullId, source, ct);
        }

        if (!upgradeSecond)
        {
          upgradeFirst = CheckExists(id, source, ct);
        }

        if (upgradeFirst || upgradeSecond)
        {
          if (upgradeSecond)
          {
            errorLevel = Update(fullId, out result, out error, ct);
          }
          else if (upgradeFirst)
          {
            errorLevel = Update(id, out result, out error, ct);
          }
        }
        else
        {
          result = "Software is not installed on this computer";
        }
      }
      catch (Exception ex)
      {
        error = ex.Message;
      }

      return errorLevel;
    }

    public SoftwareWinGetSearchInfo SearchSoftwareWithCache(string software, CancellationToken ct = default)
    {
      // Searches the winget source with a 24-hour cache keyed by the exact search text. Searches
      // that found nothing are not cached, so they run winget again each time.
      CacheItem cItem = CacheWingetSearch.GetCacheItem(software);
      if (cItem != null)
      {
        return cItem.Value as SoftwareWinGetSearchInfo;
      }

      SoftwareWinGetSearchInfo searchResult = this.Search(software, SoftwareWinGet.InstallSourceWinGet, ct);
      if (searchResult != null)
      {
        if (searchResult.Found)
        {
          CacheWingetSearch.Add(software, searchResult, DateTimeOffset.Now.AddMinutes(CacheSoftwareMin));
        }
      }

      return searchResult;
    }
  }
}
