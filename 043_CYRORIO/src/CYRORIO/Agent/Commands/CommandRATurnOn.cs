/*
 * Downloads an installer from a requested link, runs it with assembled arguments and returns a
 * serialized result. ExecuteAsync rejects non-Windows hosts, a missing or blank LinkToSetup, and
 * calls made while IsProcessing is set. Otherwise it checks the link with
 * securityService.CheckUrlInWhiteList and starts InstallAsync. InstallAsync holds the flag for the
 * whole run. It downloads the file through softwareService and gives it an extension if it has
 * none. It then launches the file with AppHelper.Run, waits up to ten seconds and maps the exit
 * code to a result.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Commands.Models;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Enum;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services.Support;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Platform.Windows;

namespace CYRORIO.Agent.Commands
{
    public static class CommandRATurnOn
    {
        private static bool _isProcessing;

        /// <summary>
        /// The setter is private, so only InstallAsync changes the flag, and ExecuteAsync only
        /// reads it.
        /// </summary>
        public static bool IsProcessing
        {
            get => _isProcessing;
            private set => _isProcessing = value;
        }

        public static async Task<string> ExecuteAsync(ISoftwareService softwareService, 
            ISecurityService securityService, string request, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            CommandSellarioResultData result = new CommandSellarioResultData();
            if (!OperatingSystem.IsWindows())
            {
                result.SetData((int)CommandResult.Error, $"{Api.Sep_15.OperatingSystemError}{Environment.OSVersion.Platform}{Api.Sep_15.OperatingSystemErrorText}");
            }
            else
            {
                InstallAppParameters parameters = JsonConvert.DeserializeObject<InstallAppParameters>(request);

                // The null-conditional accesses let this log line run before validation, even when
                // the request deserializes to null.
                logger.Information($"{Api.Sep_15.ProcessExecutableLink}{parameters?.LinkToSetup}{Api.Sep_15.ProcessAllowRestart}{parameters?.AllowRestart}{Api.Sep_15.ProcessCLIParameters}{parameters?.CLIParameters}{Api.Sep_15.ProcessBuildUrl}{parameters?.BuildUrl}");

                if (parameters == null || string.IsNullOrWhiteSpace(parameters.LinkToSetup))
                {
                    result.SetData((int)CommandResult.Error, Api.Sep_15.ProcessParametersError);
                }
                else
                {
                    if (IsProcessing)
                    {
                        result.SetData((int)CommandResult.Error, Api.Sep_15.TurnOnInProccesRa);
                    }
                    else
                    {
                        // This call runs before any try block, so an exception from it propagates
                        // out of ExecuteAsync instead of becoming an Error result.
                        securityService.CheckUrlInWhiteList(parameters.LinkToSetup, true);
                        // StartNew with an async lambda produces a nested task. Awaiting the outer
                        // task resumes once InstallAsync reaches its first incomplete await, so
                        // the JSON returned below never carries the install outcome.
                        await Task.Factory.StartNew(() => InstallAsync(softwareService, parameters, logger, cancellationToken));
                    }
                }
            }
            return JsonConvert.SerializeObject(result);
        }

        private static async Task<string> InstallAsync(ISoftwareService softwareService,
            InstallAppParameters parameters, ILogger logger,
            CancellationToken cancellationToken = default)
        {
            // The flag is set here and cleared in finally, so it covers the download, the launch
            // and the ten-second wait.
            IsProcessing = true;
            var result = new CommandSellarioResultData();
            try
            {
                var buildFile = await softwareService.Download(parameters.LinkToSetup, cancellationToken: cancellationToken);

                // A downloaded name without a dot gets Api.Sep_15.Exe appended: "setup" becomes
                // "setup" plus that suffix. The renamed file is registered with DeleteFileHelper,
                // and FilePath is updated so the later steps use the new path.
                if (!Path.GetFileName(buildFile.FilePath).Contains('.'))
                {
                    string exePath = buildFile.FilePath + Api.Sep_15.Exe;
                    File.Move(buildFile.FilePath, exePath);
                    DeleteFileHelper.Register(exePath);
                    buildFile.FilePath = exePath;
                }

                // The arguments are TurnOnParameters, plus TurnOnMsiRestart only when AllowRestart
                // is true, plus Space and CLIParameters when those are non-blank. For example,
                // AllowRestart false with "/q" gives TurnOnParameters, Space, then "/q".
                string installParameters = $"{Api.Sep_15.TurnOnParameters}{(parameters.AllowRestart ? Api.Sep_15.TurnOnMsiRestart : string.Empty)}";
                if (!string.IsNullOrWhiteSpace(parameters.CLIParameters))
                {
                    installParameters += $"{Api.Sep_15.Space}{parameters.CLIParameters}";
                }

                logger.Information($"{Api.Sep_15.ProcessPath}{buildFile.FilePath}{Api.Sep_15.Space}{installParameters}");

                SystemHelper.WriteLog($"[{AgentConstants.GetApplicationLogSource()}] Update running process \"{buildFile.FilePath} {installParameters}\"...", AgentConstants.GetApplicationLogSource());

                Process process = AppHelper.Run(buildFile.FilePath, installParameters, Api.Sep_15.AppNamespace, ProcessWindowStyle.Normal);
                process.WaitForExit(10 * 1000); //wait for 10 seconds
                // If the process is still running after the wait, only a warning is logged and the
                // result keeps its default state. The process is neither killed nor waited on
                // further.
                if (process.HasExited)
                {
                    // An exit code of 0 leaves the result as constructed.
                    if (process.ExitCode != 0)
                    {
                        logger.Error($"{Api.Sep_15.ProcessExitCode}{process.ExitCode}");
                        // Exit code 5 is reported as SuccessWithWarning. Every other non-zero code
                        // becomes Error with the code in its message.
                        if (process.ExitCode == 5) //Access denied
                        {
                            result.SetData((int)CommandResult.SuccessWithWarning, Api.Sep_15.ProcessSuccesWithWarning);
                        }
                        else
                        {
                            result.SetData((int)CommandResult.Error, $"{Api.Sep_15.ProcessError}{process.ExitCode}");
                        }
                    }
                }
                else
                {
                    logger.Warning(Api.Sep_15.ProcessApplicationHangUp);
                }

                logger.Information(Api.Sep_15.ProcessShellEnd);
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
