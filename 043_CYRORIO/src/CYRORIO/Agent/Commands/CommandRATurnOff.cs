/*
 * Runs an uninstaller found in the registry on a background task and returns a serialized result.
 * Execute reads the shared IsProcessing flag and either returns an error result or starts
 * InternalExecute without waiting for it, so its JSON reflects only that busy check.
 * InternalExecute sets the flag, reads the uninstaller path from REGKEYNAME_RD and falls back to
 * REGKEYNAME_RA, runs the uninstaller and waits for it, then deletes the executable. The flag is
 * cleared in a finally block.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Commands.Models;
using CYRORIO.Agent.Enum;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Platform.Windows;

namespace CYRORIO.Agent.Commands
{
    public static class CommandRATurnOff
    {
        public const string REGKEYNAME_RD = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{42DB2568-ABAC-497A-8F47-05F9E3A7BA18}";
        public const string REGKEYNAME_RA = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Remote Assistant";

        /// <summary>
        /// Only InternalExecute changes this flag: it sets it once the background task runs and
        /// clears it when that method finishes.
        /// </summary>
        private static bool _isProcessing;
        public static bool IsProcessing
        {
            get { return _isProcessing; }
            set { _isProcessing = value; }
        }

        public static string Execute(ILogger logger)
        {
            var result = new CommandSellarioResultData();
            if (IsProcessing)
            {
                result.SetData((int)CommandResult.Error, Api.Sep_15.Log_analysis_64);
            }
            else
            {
                // Execute never observes the string that the task returns, so the uninstall
                // outcome reaches only the logger, and only when an exception occurs.
                Task.Factory.StartNew(()=>InternalExecute(logger));
            }
            return JsonConvert.SerializeObject(result);
        }

        private static string InternalExecute(ILogger logger)
        {
            // This check throws inside the task before the flag is set, so IsProcessing stays
            // false on non-Windows hosts.
            if (!OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            IsProcessing = true;
            var result = new CommandSellarioResultData();
            try
            {
                string uninstallerPath = Registry.GetValue(RegistryKey.LOCAL_MACHINE, 
                    REGKEYNAME_RD, Api.Sep_15.UninstallProcessPath, null) as string;

                // A null, empty or whitespace value under the first key moves the lookup to the
                // second key.
                if (string.IsNullOrWhiteSpace(uninstallerPath))
                {
                    uninstallerPath = Registry.GetValue(RegistryKey.LOCAL_MACHINE, 
                        REGKEYNAME_RA, Api.Sep_15.UninstallProcessPath, null) as string;
                }

                // When neither key yields a path, the result is NotInstalled and nothing is run.
                if (string.IsNullOrWhiteSpace(uninstallerPath))
                {
                    result.SetData((int)CommandResult.NotInstalled, Api.Sep_15.UnableToRunUninstaller);
                }
                else
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = uninstallerPath, 
                        Arguments = Api.Sep_15.Appdata + Path.GetDirectoryName(uninstallerPath),
                        UseShellExecute = false
                    };

                    var process = new Process {StartInfo = startInfo};
                    process.Start();
                    // This wait has no timeout, so the file deletion and the flag reset happen
                    // only after the uninstaller exits.
                    process.WaitForExit();
                    if (File.Exists(uninstallerPath))
                    {
                        File.Delete(uninstallerPath);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                result.SetData((int)CommandResult.Error, e.GetMessage());
            }
            finally
            {
                IsProcessing = false;
            }

            return JsonConvert.SerializeObject(result);
        }
    }
}
