using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Commands.Models;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Commands;

public static class CommandInstallApp
{
    public static async Task<CommandSellarioResultData> ExecuteAsync(ISoftwareService softwareService
                                                                , ISecurityService securityService
                                                                , string request
                                                                , bool applySilent
                                                                , ILogger logger
                                                                , CancellationToken cancellationToken = default)
    {
        CommandSellarioResultData resultData = new CommandSellarioResultData();
        var installAppInfo  = JsonConvert.DeserializeObject<InstallAppParameters>(request);

        logger.Information($"DEBUG: LinkToSetup={installAppInfo?.LinkToSetup}, AllowRestart={installAppInfo?.AllowRestart}, CLIParameters={installAppInfo?.CLIParameters}, BuildUrl={installAppInfo?.BuildUrl}");

        // A request that does not parse, or that has neither link, ends here with code 2 before
        // any download.
        if (installAppInfo == null || (string.IsNullOrWhiteSpace(installAppInfo.LinkToSetup) && string.IsNullOrWhiteSpace(installAppInfo.BuildUrl)))
        {
            logger.Information("[CommandInstallApp]: No setup info or download link found");
            resultData.SetData(2, ErrorConstants.ERROR_GETTER_URL_EMPTY);
            return resultData;
        }

        // BuildUrl stands in only when LinkToSetup is blank, so the same allow-list check below
        // covers whichever link is used.
        if (string.IsNullOrWhiteSpace(installAppInfo.LinkToSetup))
        {
            logger.Information("[CommandInstallApp]: LinkToSetup is empty, using BuildUrl via Go Proxy");
            installAppInfo.LinkToSetup = installAppInfo.BuildUrl;
        }

        securityService.CheckUrlInWhiteList(installAppInfo.LinkToSetup, true);

        // The installation runs on a separate task; its result (errors, exit code) is the command's.
        resultData = await Task.Factory.StartNew(async () =>
        {
            return await InstallAsync
            (
                softwareService
                , installAppInfo
                , applySilent
                , logger
                , cancellationToken
            );

        }).Unwrap();

        return resultData;
    }


    private static async Task<CommandSellarioResultData> InstallAsync(ISoftwareService softwareService
                                           , InstallAppParameters installAppInfo
                                           , bool applySilent
                                           , ILogger logger
                                           , CancellationToken cancellationToken = default)
    {
        CommandSellarioResultData resultData = new CommandSellarioResultData();
        try
        {
                var dl = await softwareService.Download(installAppInfo.LinkToSetup!, subFolder: null, checkFileHash: true, defaultPath: false, cancellationToken: cancellationToken);
                // A downloaded file without an extension gets ".exe" so that it can be started
                if (!System.IO.Path.GetFileName(dl.FilePath).Contains('.'))
                {
                    var newPath = dl.FilePath + ".exe";
                    File.Move(dl.FilePath, newPath);
                    // The renamed file is registered under its new name, since the old path no
                    // longer exists after the move.
                    DeleteFileHelper.Register(newPath);
                    dl.FilePath = newPath;
                }
                var (fileName, arguments) = GetParamsCommandLine(dl.FilePath, installAppInfo, applySilent);

            logger.Information($"[{LoggerCategory.Install}]: Will run {fileName} {arguments}");
            SystemHelper.WriteLog($"{AgentConstants.GetApplicationLogSource()}[InstallAppEntity]: will be runned command = {fileName} {arguments}", AgentConstants.GetApplicationLogSource());
            var myProcess = AppHelper.Run(fileName!, arguments, "");

            // Waits up to 600000 ms, ten minutes; a setup still running after that is handed to
            // WatchProcess instead of being killed.
            myProcess.WaitForExit(600000);

            if (myProcess.HasExited)
            {
                if (myProcess.ExitCode != 0)
                {
                    logger.Error($"[{LoggerCategory.Install}]: Error exitcode = {myProcess.ExitCode}");

                    // Код 5 означает ERROR_ACCESS_DENIED
                    if (myProcess.ExitCode == 5)
                    {
                        resultData.SetData(5,
                            ErrorConstants.EXIT_CODE_ACCESS_DENIED);
                    }
                    else
                    {
                        resultData.SetData(2, $"exitCode = {myProcess.ExitCode}");
                    }
                }
                else
                {
                    logger.Information($"[{LoggerCategory.Install}]: Exitcode = 0");
                }
            }
            else
            {
                logger.Warning($"[{LoggerCategory.Install}]: Detected running process and application reload");
                _ = Task.Run(async () =>
                {
                    await WatchProcess(myProcess, logger, cancellationToken);
                });
            }
            logger.Information($"[{LoggerCategory.Install}]: Detected end work");
        }
        catch(Exception ex)
        {
            logger.Error(ex, null);
            resultData.SetData(2, ex.GetMessage());
        }

        return resultData;
    }

    private static async Task WatchProcess(Process process, ILogger logger, CancellationToken cancellationToken)
    {
        try
        {
            // The start is set ten seconds back, so the elapsed times logged include about ten
            // seconds before watching began.
            var startWorkProcess = DateTime.UtcNow - TimeSpan.FromSeconds(10);
            TimeSpan ts;
            var lastLog = DateTime.UtcNow;

            while (!cancellationToken.IsCancellationRequested)
            {
                if (process.HasExited)
                    break;

                if (DateTime.UtcNow - lastLog > TimeSpan.FromMinutes(1))
                {
                    ts = DateTime.UtcNow - startWorkProcess;
                    lastLog = DateTime.UtcNow;
                    logger.Information($"[{LoggerCategory.WatchProsesses}]: Watching ... {ts.TotalSeconds} sec.");
                }

                // The check runs every five seconds and progress is logged about once a minute;
                // cancelling the token ends the delay with OperationCanceledException.
                await Task.Delay(5000, cancellationToken);
            }

            if (process.HasExited)
            {
                ts = DateTime.UtcNow - startWorkProcess;
                logger.Information($"[{LoggerCategory.WatchProsesses}]: Process exited with code { process.ExitCode }. Elapsed { ts }.");
            }
        }
        catch (OperationCanceledException)
        {
            logger.Information($"[{LoggerCategory.WatchProsesses}]: WatchProcess cancelled ");
        }
        catch (Exception ex)
        {
            logger.Error($"[{LoggerCategory.WatchProsesses}]: Error in WatchProcess: {ex.GetMessage()}");
        }
    }

    private static (string fileName, string arguments) GetParamsCommandLine(string filePath, InstallAppParameters installAppInfo, bool applySilent)
    {
        string arguments = Constants.AgentConstants.INSTALL_ARGUMENT_SILENT,
               fileName = filePath;

        if (OperatingSystem.IsWindows() && installAppInfo.AllowRestart)
        {
            arguments += Constants.AgentConstants.INSTALL_ARGUMENT_RESTART;
        }

        if (!string.IsNullOrWhiteSpace(installAppInfo.CLIParameters))
        {
            arguments = arguments + Constants.AgentConstants.INSTALL_ARGUMENT_SPASE + installAppInfo.CLIParameters;
        }

        // Trim removes the leading or trailing separator left when the silent or restart argument
        // is empty.
        arguments = arguments.Trim();

        if (OperatingSystem.IsWindows())
        {
            // The silent flag is added only when the caller asks for it, it is not already present
            // in any letter case, and the arguments do not end with %GUI%.
            if (applySilent && !arguments.Contains(Constants.AgentConstants.WINDOWS_SILENT_FLAG, StringComparison.InvariantCultureIgnoreCase) && !arguments.EndsWith(@"%GUI%", StringComparison.InvariantCultureIgnoreCase))
            {
                arguments = Constants.AgentConstants.WINDOWS_SILENT_FLAG + arguments;
            }
        }
        else if (OperatingSystem.IsMacOS())
        {
            // The path token becomes the downloaded file's path before the '#' check, so a
            // "#program#" prefix can pass the script to its own interpreter.
            arguments = arguments.Replace(Constants.AgentConstants.SCRIPT_PATH_URL_TOKEN, filePath);
            if (arguments.StartsWith('#'))
                fileName = GetScriptConsole(ref arguments);
            else
                fileName = Constants.AgentConstants.MACOS_SHELL_BASH;
        }
        else if (OperatingSystem.IsLinux())
        {
            if (AppHelper.IsDebian())
            {
                arguments = arguments.Replace(Constants.AgentConstants.SCRIPT_PATH_URL_TOKEN, filePath);
                if (arguments.StartsWith('#'))
                    fileName = GetScriptConsole(ref arguments);
                else
                    fileName = Constants.AgentConstants.LINUX_SHELL_BASH;
            }
            else if (AppHelper.IsRpm())
            {
                arguments = arguments.Replace(Constants.AgentConstants.SCRIPT_PATH_URL_TOKEN, filePath);
                if (arguments.StartsWith('#'))
                    fileName = GetScriptConsole(ref arguments);
                else
                    fileName = Constants.AgentConstants.LINUX_SHELL_BASH_SYMLINC;
            }
            else
            {
                // Linux setups are only built for Debian or RPM systems; any other distribution
                // throws before a process starts.
                throw new PlatformNotSupportedException();
            }
        }

        return (fileName, arguments);
    }

    private static string GetScriptConsole(ref string arguments)
    {
        var applyArgument = arguments.TrimStart('#');
        // After the leading '#' characters are stripped, another '#' must close the program name;
        // without one the line cannot be split, so this throws.
        if (!applyArgument.Contains('#'))
        {
            throw new Exception($"[{LoggerCategory.Install}]: Not found symbol # for split a string - {arguments}. Please pass example: {Constants.AgentConstants.SCRIPT_PATH_URL_EXAMPLE}");
        }
        // The text up to the second '#' becomes the program, the rest its arguments; "#sh#-x
        // run.sh" gives "sh" and "-x run.sh".
        var term = applyArgument.Substring(0, applyArgument.IndexOf('#'));
        arguments = applyArgument.Substring(applyArgument.IndexOf('#') + 1).Trim();
        return term;
    }
}
