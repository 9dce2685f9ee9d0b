/*
 * Receives agent commands either as direct method calls or as a command name with string
 * arguments, runs each through its command class, and on failure logs it, warns the user and
 * rethrows. Every entry point first resolves its collaborators lazily from the service provider
 * through Configure, so no service is fetched at construction. ExecuteCommand is the dispatcher.
 * It may decrypt the profile, name and arguments using the hardware id, then routes to a typed
 * method or, for unknown names, to plugin invocation. It wraps the outcome in a versioned result,
 * writes a copy to the local results folder and re-encrypts the result when the request arrived
 * encrypted. Dispose cancels the token shared by the long-running commands.
 */
using SELLARIO.Settings.Client.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Auth;
using CYRORIO.Agent.Commands;
using CYRORIO.Agent.Commands.Models;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Models.Commands.Snmp;
using CYRORIO.Agent.SIO.Client.Interfaces;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Agent.Services.Settings;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Plugin.Manager.Models;
using CYRORIO.Plugin.Manager.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable CS0618
namespace CYRORIO.Agent.Services
{
    /// <summary>
    /// Serves as both the command entry point and the ICommandContext; every service field below is
    /// null until Configure fills it.
    /// </summary>
    public sealed class CommandService : ICommandService, ICommandContext, IDisposable
    {
        private readonly ILogger<CommandService> _logger;
        /// <summary>
        /// Shared by every command that takes a token; after Dispose cancels it, any command
        /// started later receives an already-cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Uppercased hardware id, fixed for the instance's lifetime; the same value is passed to
        /// SimpleDecrypt for requests and to SimpleEncrypt for replies.
        /// </summary>
        private readonly string _hid;
        /// <summary>
        /// These references start null and are filled by Configure; a missing registration leaves a
        /// field null, and Configure tries again on its next call.
        /// </summary>
        private IAgentService? _agentService;
        private IAgentTaskManager? _agentTaskManager;
        private ISettingsService? _settingsService;
        private ITaskDataFactory? _taskDataFactory;
        private ICheckHidService? _checkHidServer;
        private IPluginTaskService? _pluginTaskService;
        private IUpdateSettingsService? _settingsManagementService;
        private IUpdateAlertSettingsService? _alertSettingsManagementService;
        private IUpdateCommonSettingsService? _commonSettingsManagementService;
        private IMsTokensManager? _msTokensManager;
        private INotifyService? _notificationService;
        private ISecurityService? _securityService;
        private INetworkService? _networkService;
        private ISoftwareService? _softwareService;
        private System.Net.Http.IHttpClientFactory? _httpClientFactory;

        /// <summary>
        /// Only stores the provider and computes the hardware id; no services are resolved here, so
        /// construction does not depend on what is registered yet.
        /// </summary>
        public CommandService(IServiceProvider serviceProvider, ILoggerFactory loggerFactory)
        {
            _serviceProvider = serviceProvider;
            // Uppercased once here so every encrypt and decrypt call uses the same casing of the
            // id.
            _hid = MSP360Data.GetHid(true).ToUpper();
            _logger = loggerFactory?.CreateLogger<CommandService>()!;
        }

        /// <summary>
        /// Each SNMP entry point follows one pattern: resolve services, decrypt the JSON payload if
        /// it is Base64, deserialize it into the command's request type and call Execute
        /// synchronously with the channel id and the shared token.
        /// </summary>
        public void DiscoverySnmpDevices(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            // Configure runs before the try here, so a failure while resolving services is not
            // logged or turned into a warning by this method's catch.
            Configure();
            try
            {
                // A payload that is not Base64 passes through unchanged; the detected algorithm is
                // discarded because this method sends back nothing to encrypt.
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                var discoverySnmpDevices = new CommandDiscoverySnmpDevices(_agentService, _agentTaskManager, _settingsService, _httpClientFactory, _logger);
                // Malformed JSON makes Newtonsoft throw, which lands in the catch below.
                discoverySnmpDevices.Execute(JsonConvert.DeserializeObject<DiscoverySnmpDevicesRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                // Configure already ran before the try, so the notification service is resolved
                // for this warning; the exception still propagates to the caller after the user is
                // told.
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }

        }

        public void ScanSnmpDevices(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                // Scanning, like discovery and login, also needs the settings service and the HTTP
                // client factory.
                var scanSnmpDevices = new CommandScanSnmpDevices(_agentService, _agentTaskManager, _settingsService, _httpClientFactory, _logger);
                scanSnmpDevices.Execute(JsonConvert.DeserializeObject<ScanSnmpDevicesRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void GetSnmpDeviceState(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                // The state and info commands take only the agent service and the task manager.
                var getSnmpDeviceInfo = new CommandGetSnmpDeviceState(_agentService, _agentTaskManager, _logger);
                getSnmpDeviceInfo.Execute(JsonConvert.DeserializeObject<GetSnmpDeviceStateRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void GetSnmpDeviceInfo(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                var getSnmpDeviceInfo = new CommandGetSnmpDeviceInfo(_agentService, _agentTaskManager, _logger);
                getSnmpDeviceInfo.Execute(JsonConvert.DeserializeObject<GetSnmpDeviceInfoRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void LoginSnmpDevice(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                // Login receives the same four services as discovery and scanning.
                var loginSnmpDevice = new CommandLoginSnmpDevice(_agentService, _agentTaskManager, _settingsService, _httpClientFactory, _logger);
                loginSnmpDevice.Execute(JsonConvert.DeserializeObject<LoginSnmpDeviceRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void ScanIpAddresses(string data, string channelId)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                // IP scanning needs no settings service or HTTP factory, only the agent service
                // and the task manager.
                var scanIpAddresses = new CommandScanIpAddresses(_agentService, _agentTaskManager, _logger);
                scanIpAddresses.Execute(JsonConvert.DeserializeObject<ScanIpAddressesRequestClientData>(data1), channelId, _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other SNMP calls this one returns data and takes no channel id: the command's
        /// result is serialized to JSON and handed straight back.
        /// </summary>
        public string GetSnmpDeviceOids(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            Configure();
            try
            {
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                var command = new CommandGetSnmpDeviceOids(_agentService, _agentTaskManager, _logger);
                return JsonConvert.SerializeObject(command.Execute(JsonConvert.DeserializeObject<GetSnmpDeviceOidsRequestClientData>(data1), _cts.Token));
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// From here on, entry points call Configure inside the try and again in the catch, so the
        /// notification service is resolved even if the first resolution failed.
        /// </summary>
        public void Download(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                var data1 = data;
                TrimDataIfNeed(ref data1, out _);
                var command = new CommandDownload(_softwareService, _logger);
                command.Execute(JsonConvert.DeserializeObject<DownloadData>(data1), _cts.Token);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                // Repeated so the warning below has a notification service; fields that are
                // already set are not looked up again.
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// Decrypts the payload before Configure runs, so a decryption failure reaches the catch
        /// with services unresolved; the Configure call in the catch covers that case.
        /// </summary>
        public void NotifyMessage(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                TrimDataIfNeed(ref data, out _);
                Configure();
                // Runs the async command on the thread pool and blocks until it ends; Wait wraps
                // any failure in an AggregateException, and that is what the catch logs and
                // rethrows.
                Task.Run(async () => await CommandNotifyMessage.ExecuteAsync(_notificationService, JsonConvert.DeserializeObject<NotifyMessageData>(data))).Wait();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void ForceGroupTask(Guid groupTaskGuid)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The Guid arrives already parsed; through ExecuteCommand a malformed value throws
                // from Guid.Parse before this method is entered, so no warning is shown for it.
                CommandForceGroupTask.Execute(_settingsManagementService, groupTaskGuid);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// Returns the JSON form for direct callers; ExecuteCommand calls ForceUpdateInternal
        /// instead, so it can read ErrorCode from the object.
        /// </summary>
        public string ForceUpdate(string newBuildUrl) => JsonConvert.SerializeObject(ForceUpdateInternal(newBuildUrl));

        public CommandSellarioResultData ForceUpdateInternal(string newBuildUrl)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // Result blocks until the update finishes; the token passed is _cts.Token, so only
                // Dispose cancels it from this class.
                return Task.Run(async () => await CommandForceUpdate.ExecuteAsync(_softwareService, _securityService, _taskDataFactory, newBuildUrl, _logger, _cts.Token)).Result;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void ForceScheduleTasks(string pluginName)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandForceScheduleTasks.Execute(_pluginTaskService, pluginName);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void Stop()
        {
            // Uses the plain ILogger methods; on error the exception is appended as text after the
            // error resource instead of being passed as the exception argument.
            _logger.LogInformation(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The value 100 is passed to RunTask as given, the same value Restart uses.
                CommandStop.RunTask(100);
            }
            catch (Exception exception)
            {
                _logger.LogError($"{Resources.Error_Command_exec} {exception}");
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void Restart()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The restart command gets the task factory and the hardware id checker resolved
                // by Configure.
                CommandRestart.RunTask(_taskDataFactory, _checkHidServer, 100);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// profile is not used; the diagnostic command receives the whole service provider and the
        /// message.
        /// </summary>
        public void SendDiagnosticLog(string profile, string message)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // Waited on the thread pool like NotifyMessage, so failures surface as an
                // AggregateException.
                Task.Run(async () => await CommandSendDiagnosticLog.ExecuteAsync(_serviceProvider, message)).Wait();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// profile is unused, and the uninstall command runs without Configure because it needs
        /// only the logger; Configure is still called in the catch so the warning can be shown.
        /// </summary>
        public void UnistalClientCommand(string profile)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                CommandUninstallClient.Execute(_logger);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void Pause(string time)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The time string is forwarded unchanged to the pause command.
                CommandPause.Execute(_agentService, time);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void Continue()
        {
            // The log call sits inside the try here, so even a logging failure would reach the
            // catch.
            try
            {
                _logger.Information(Resources.Info_Command_exec);
                Configure();
                CommandContinue.Execute(_agentService);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public string GetServiceInfo()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The result object is serialized here; ExecuteCommand stores this string as the
                // envelope's Result.
                var result = CommandGetServiceInfo.Execute(_agentService);
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public CommandSellarioResultData InstallApp(string request)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The request string goes to the command along with true; the returned object
                // carries an ErrorCode that ExecuteCommand turns into the Error flag.
                return Task.Run(async () => await CommandInstallApp.ExecuteAsync(_softwareService, _securityService, request, true, _logger, _cts.Token)).Result;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();

                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void RegenerateClientHID()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // Task.Run is given the method group, which starts RegenerateClientHIDAsync on the
                // thread pool; Wait blocks until it has finished.
                Task.Run(RegenerateClientHIDAsync).Wait();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        /// <summary>
        /// Its catch only logs and rethrows: no Configure call and no user warning, unlike the
        /// other entry points.
        /// </summary>
        public CommandSellarioResultData EditAccount(string request)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                return Task.Run(async () => await CommandEditAccount.ExecuteAsync(_msTokensManager, request, _logger, _cts.Token)).Result;
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                throw;
            }
        }

        public void UpdateSettings(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The data string is not decrypted here; when called from ExecuteCommand the
                // argument may already have been decrypted there.
                CommandUpdateSettings.Execute(_settingsManagementService, _alertSettingsManagementService, _commonSettingsManagementService, data);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void WakeOnLan(string macAddress)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The task is waited on directly rather than through Task.Run, so the command
                // starts on the calling thread.
                CommandWakeOnLan.ExecuteAsync(macAddress).Wait();
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                throw;
            }
        }

        public void SetDebugMode(bool value)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandSetDebugMode.Execute(value);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                // The warning depends on the requested mode: true selects the debug-on error text,
                // false the debug-off one.
                if (value)
                {
                    _notificationService.Warning(Resources.Warning_DebugModeOnError);
                }
                else
                {
                    _notificationService.Warning(Resources.Warning_DebugModeOffError);
                }
                throw;
            }
        }

        /// <summary>
        /// Its catch does not rethrow, so a failure is only logged and shown as a debug-off
        /// warning, and callers, ExecuteCommand included, continue as if it had succeeded.
        /// </summary>
        public void DeleteDebugConfig()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandDeleteDebugConfig.Execute(_taskDataFactory, _checkHidServer);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_DebugModeOffError);
            }
        }

        public string GetAgentTasks(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                // The command's string is returned as is; ExecuteCommand passes it back without
                // wrapping it in a result envelope.
                return CommandGetAgentTasks.Execute(_agentTaskManager, data);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_GetTasksError);
                throw;
            }
        }

        public void CancelAgentTasks(string data)
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandCancelAgentTasks.Execute(_agentTaskManager, data);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                // Task and network operations each have their own warning text, so the user learns
                // which kind of operation failed.
                _notificationService.Warning(Resources.Warning_CancelTaskError);
                throw;
            }
        }

        public void NetworkAgentOn()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandNetworkAgentOn.Execute(_networkService);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_NetworkAgentModeOnError);
                throw;
            }
        }

        public void NetworkAgentOff()
        {
            _logger.Information(Resources.Info_Command_exec);
            try
            {
                Configure();
                CommandNetworkAgentOff.Execute(_networkService);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                Configure();
                _notificationService.Warning(Resources.Warning_NetworkAgentModeOffError);
                throw;
            }
        }

        /// <summary>
        /// Dispatches a named command. Arguments may arrive encrypted, and the reply is encrypted
        /// the same way. Most commands return a serialized InvokeCommandResultData, and a copy of
        /// its result is stored locally.
        /// </summary>
        public string ExecuteCommand(string profile, string commandName, string[] arguments)
        {
            // A null array becomes empty so Length can be logged; cases that index arguments[0] or
            // arguments[1] still throw IndexOutOfRangeException when too few are sent, and nothing
            // here catches it.
            arguments = arguments ?? Array.Empty<string>();
            _logger.Information(string.Format(Resources.Info_Command_exec_2_args, commandName, arguments.Length));
            var cryptoAlgorithm = CryptoAlgorithm.AES;
            var encrypted = false;
            // Resolved here, ahead of Configure, because the results folder is read before any
            // command runs; with no provider or registration resultsDir is null and no result file
            // is written.
            if(_settingsService == null && _serviceProvider != null)
            {
                _settingsService = _serviceProvider.GetService(typeof(ISettingsService)) as ISettingsService;
            }
            var resultsDir = _settingsService?.GetCommandResultStoreFolder();
            try
            {
                // Decrypts profile, name and arguments in place when Base64 is detected, and
                // reports which algorithm worked so the reply can use it. The empty catch swallows
                // decryption errors: encrypted stays false, values keep whatever state they
                // reached, and the reply is sent in plain text.
                encrypted = TrimDataIfNeed(ref profile, ref commandName, ref arguments, out cryptoAlgorithm);
                _logger.Debug(string.Format(Resources.Info_Command_exec_2_args, commandName, arguments.Length));
            }
            catch { }
            // At most one of these three is filled per call, and which one it is decides how the
            // envelope below is built.
            CommandSellarioResultData sellarioResultData = null;
            InvokeCommandResult invokedData = null;
            var invokedDataResult = string.Empty;
            // Matches the possibly decrypted name against the FunctionNames constants; any name
            // without a case goes to plugin invocation in default.
            switch (commandName)
            {
                case FunctionNames.DiscoverySnmpDevices:
                    // SNMP commands expect the JSON payload first and the channel id second.
                    DiscoverySnmpDevices(arguments[0], arguments[1]);
                    break;
                case FunctionNames.ScanSnmpDevices:
                    ScanSnmpDevices(arguments[0], arguments[1]);
                    break;
                case FunctionNames.GetSnmpDeviceState:
                    GetSnmpDeviceState(arguments[0], arguments[1]);
                    break;
                case FunctionNames.GetSnmpDeviceInfo:
                    GetSnmpDeviceInfo(arguments[0], arguments[1]);
                    break;
                case FunctionNames.LoginSnmpDevice:
                    LoginSnmpDevice(arguments[0], arguments[1]);
                    break;
                case FunctionNames.GetSnmpDeviceOids:
                    // GetSnmpDeviceOids and GetAgentTasks return their string at once, skipping
                    // the envelope, the saved result file and reply encryption.
                    return GetSnmpDeviceOids(arguments[0]);
                case FunctionNames.ScanIpAddresses:
                    ScanIpAddresses(arguments[0], arguments[1]);
                    break;
                case FunctionNames.Download:
                    Download(arguments[0]);
                    break;
                case FunctionNames.NotifyMessage:
                    NotifyMessage(arguments[0]);
                    break;
                case FunctionNames.GetServiceInfo:
                    invokedDataResult = GetServiceInfo();
                    break;
                case FunctionNames.WakeOnLan:
                    WakeOnLan(arguments[0]);
                    break;
                case FunctionNames.NetworkAgentOn:
                    NetworkAgentOn();
                    break;
                case FunctionNames.NetworkAgentOff:
                    NetworkAgentOff();
                    break;
                case FunctionNames.ForceGroupTask:
                    // Guid.Parse here and bool.Parse below run before the target method, so a
                    // malformed argument throws FormatException out of ExecuteCommand without a
                    // user warning.
                    ForceGroupTask(Guid.Parse(arguments[0]));
                    break;
                case FunctionNames.ForceScheduleTasks:
                    ForceScheduleTasks(arguments[0]);
                    break;
                case FunctionNames.GetAgentTasks:
                    return GetAgentTasks(arguments[0]);
                case FunctionNames.CancelAgentTasks:
                    CancelAgentTasks(arguments[0]);
                    break;
                case FunctionNames.Stop:
                    Stop();
                    break;
                case FunctionNames.Restart:
                    Restart();
                    break;
                case FunctionNames.Pause:
                    Pause(arguments[0]);
                    break;
                case FunctionNames.Continue:
                    Continue();
                    break;
                case FunctionNames.UpdateSettings:
                    UpdateSettings(arguments[0]);
                    break;
                case FunctionNames.SetDebugMode:
                    SetDebugMode(bool.Parse(arguments[0]));
                    break;
                case FunctionNames.DeleteDebugConfig:
                    DeleteDebugConfig();
                    break;
                case FunctionNames.InstallApp:
                    // InstallApp, ForceUpdate and EditAccount yield CommandSellarioResultData,
                    // whose ErrorCode later sets the envelope's Error flag.
                    sellarioResultData = InstallApp(arguments[0]);
                    break;
                case FunctionNames.ForceUpdate:
                    sellarioResultData = ForceUpdateInternal(arguments[0]);
                    break;
                case FunctionNames.SendDiagnosticLog:
                    SendDiagnosticLog(profile, arguments[0]);
                    break;
                case FunctionNames.RegenerateClientHID:
                    RegenerateClientHID();
                    break;
                case FunctionNames.EditAccount:
                    sellarioResultData = EditAccount(arguments[0]);
                    break;
                case FunctionNames.UnistalClient:
                    UnistalClientCommand(profile);
                    break;
                // Any other name is treated as a plugin command: the plugin task service receives
                // the full argument array and returns a task id, a result and an error flag.
                default:
                    try
                    {
                        Configure();
                        invokedData = CommandInvoke.Execute(_pluginTaskService, commandName, arguments);
                    }
                    catch (Exception exception)
                    {
                        // The log entry names the command that failed, which the generic user
                        // warning does not.
                        _logger.Error(exception, Resources.Error_Invoke_Command + commandName);
                        Configure();
                        _notificationService.Warning(Resources.Warning_OperationNotSuccessful);
                        throw;
                    }
                    break;
            }


            // AgentVersion is always filled from the agent assembly, whichever command ran.
            var result = new InvokeCommandResultData(){ AgentVersion = AppHelper.GetCyrorioAgentAssemblyVersion().ToString() };
            if (sellarioResultData != null)
            {
                result.Result = JsonConvert.SerializeObject(sellarioResultData);
                // Any non-zero ErrorCode marks the envelope as an error, while Result still
                // carries the whole object, code included.
                result.Error = sellarioResultData.ErrorCode != 0;
            }
            else if(invokedData != null)
            {
                result.TaskGuid = invokedData.TaskGuid;
                result.Result = invokedData.Result;
                result.Error = invokedData.Error;
            }
            else
            {
                // Only GetServiceInfo fills invokedDataResult; for the other built-in commands
                // Result stays an empty string and Error is left unset.
                result.Result = invokedDataResult;
            }
            // Arguments are recorded only for plugin commands; built-in ones pass null, which
            // writes an empty argument line. The copy is saved before encryption, so the file
            // holds the plain result.
            SaveAndRotateLocalCommandResults(resultsDir, commandName, invokedData==null?null:arguments, result.Result, _logger);
            if (encrypted)
            {
                // Uses the algorithm detected on the request, with the same fixed key string and
                // _hid that decryption used. For example, a request whose payload failed AES and
                // decrypted with SSL gets its Result encrypted with SSL.
                result.Result = CryptoHelper.SimpleEncrypt(result.Result, "4078D12A-01C2-4E24-9E51-16FBB9421E7C", _hid, cryptoAlgorithm);
            }
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Single-payload form: an empty command name means only the payload is tested and
        /// decrypted.
        /// </summary>
        private bool TrimDataIfNeed(ref string data, out CryptoAlgorithm algorithm)
        {
            var commandName = string.Empty;
            return TrimDataIfNeed(ref data, ref commandName, out algorithm);
        }

        /// <summary>
        /// Supplies an empty argument array, so no argument decryption takes place.
        /// </summary>
        private bool TrimDataIfNeed(ref string jsonData, ref string commandName, out CryptoAlgorithm algorithm)
        {
            var arguments = Array.Empty<string>();
            return TrimDataIfNeed(ref jsonData, ref commandName, ref arguments, out algorithm);
        }

        /// <summary>
        /// Decides whether a request is encrypted and decrypts it in place. A Base64 payload is
        /// decrypted first, and then the command name is decrypted too, even if the name is not
        /// Base64. Otherwise a Base64 name alone marks the request encrypted. Arguments are
        /// examined only once something was found encrypted.
        /// </summary>
        private bool TrimDataIfNeed(ref string jsonData, ref string commandName, ref string[] arguments, out CryptoAlgorithm algorithm)
        {
            var encrypted = false;
            // Starts at SSL, so a request with nothing encrypted reports SSL; callers act on the
            // algorithm only when the return value is true.
            algorithm = CryptoAlgorithm.SSL;
            try
            {
                encrypted = !string.IsNullOrEmpty(jsonData) && CYRORIO.Utils.Extensions.StringExtension.IsBase64String(jsonData);
                if (encrypted)
                {
                    jsonData = DecryptProfile(jsonData, out algorithm);
                }
                encrypted = encrypted || (!string.IsNullOrEmpty(commandName) && CYRORIO.Utils.Extensions.StringExtension.IsBase64String(commandName));
                if (encrypted)
                {
                    commandName = DecryptProfile(commandName, out algorithm);
                }
            }
            catch (Exception ex)
            {
                // Any detection or decryption failure is rethrown with the decrypt error message,
                // keeping the original as the inner exception.
                throw new Exception(Resources.Error_Decrypt, ex);
            }
            // A request found to be plain never has its arguments decrypted, even if an argument
            // looks like Base64.
            if (encrypted && arguments != null && arguments.Length > 0)
            {
                if (TrimDataIfNeed(ref arguments, out var argumentsAlgorithm))
                {
                    // The arguments' algorithm replaces the payload's or name's only when at least
                    // one argument was actually decrypted.
                    algorithm = argumentsAlgorithm;
                }
            }
            return encrypted;
        }

        /// <summary>
        /// Decrypts each Base64 argument on its own, leaves the rest untouched and keeps their
        /// order. For example, ["plain", B] with B Base64 becomes ["plain", decrypted B] and
        /// returns true. The reported algorithm comes from the last decrypted argument, and is AES
        /// when none were decrypted.
        /// </summary>
        private bool TrimDataIfNeed(ref string[] arguments, out CryptoAlgorithm algorithm)
        {
            var encrypted = false;
            algorithm = CryptoAlgorithm.AES;
            var list = new List<string>();
            foreach (var argument in arguments)
            {
                var trimedArgument = argument;
                try
                {
                    if (CYRORIO.Utils.Extensions.StringExtension.IsBase64String(argument))
                    {
                        trimedArgument = DecryptProfile(trimedArgument, out algorithm);
                        encrypted = true;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(Resources.Error_Decrypt, ex);
                }
                list.Add(trimedArgument);
            }
            // The caller's array is replaced only after every argument has been handled; a failure
            // throws before this point and leaves the original array in place.
            arguments = list.ToArray();
            return encrypted;
        }

        /// <summary>
        /// Tries AES first and falls back to SSL, setting the out value to whichever succeeded;
        /// when both fail, the SSL attempt's exception propagates and the out value is reset to
        /// AES.
        /// </summary>
        private string DecryptProfile(string profile, out CryptoAlgorithm algorithm)
        {
            try
            {
                algorithm = CryptoAlgorithm.AES;
                return CryptoHelper.SimpleDecrypt(profile, "4078D12A-01C2-4E24-9E51-16FBB9421E7C", _hid, algorithm);
            }
            catch
            {
                try
                {
                    algorithm = CryptoAlgorithm.SSL;
                    return CryptoHelper.SimpleDecrypt(profile, "4078D12A-01C2-4E24-9E51-16FBB9421E7C", _hid, algorithm);
                }
                catch
                {
                    algorithm = CryptoAlgorithm.AES;
                    throw;
                }
            }
        }

        /// <summary>
        /// Gives RegenerateClientHID a method group to hand to Task.Run.
        /// </summary>
        private async Task RegenerateClientHIDAsync()
        {
            await CommandRegenerateClientHID.ExecuteAsync(_taskDataFactory, _checkHidServer, _logger);
        }

        /// <summary>
        /// Resolves each service once and caches it. GetService returns null for an unregistered
        /// type and the as cast gives null for a mismatched one, so such a field stays null and is
        /// looked up again next time. Later calls skip the fields already set, which is why every
        /// entry point and catch can call it freely.
        /// </summary>
        private void Configure()
        {
            if (_taskDataFactory == null)
            {
                _taskDataFactory = _serviceProvider.GetService(typeof(ITaskDataFactory)) as ITaskDataFactory;
            }

            if (_checkHidServer == null)
            {
                _checkHidServer = _serviceProvider.GetService(typeof(ICheckHidService)) as ICheckHidService;
            }

            if (_agentService == null)
            {
                _agentService = _serviceProvider.GetService(typeof(IAgentService)) as IAgentService;
            }

            if (_agentTaskManager == null)
            {
                _agentTaskManager = _serviceProvider.GetService(typeof(IAgentTaskManager)) as IAgentTaskManager;
            }

            if (_settingsService == null)
            {
                _settingsService = _serviceProvider.GetService(typeof(ISettingsService)) as ISettingsService;
            }

            if (_pluginTaskService == null)
            {
                _pluginTaskService = _serviceProvider.GetService(typeof(IPluginTaskService)) as IPluginTaskService;
            }

            if (_settingsManagementService == null)
            {
                _settingsManagementService = _serviceProvider.GetService(typeof(IUpdateSettingsService)) as IUpdateSettingsService;
            }

            if (_alertSettingsManagementService == null)
            {
                _alertSettingsManagementService = _serviceProvider.GetService(typeof(IUpdateAlertSettingsService)) as IUpdateAlertSettingsService;
            }

            if (_commonSettingsManagementService == null)
            {
                _commonSettingsManagementService = _serviceProvider.GetService(typeof(IUpdateCommonSettingsService)) as IUpdateCommonSettingsService;
            }

            if (_msTokensManager == null)
            {
                _msTokensManager = _serviceProvider.GetService(typeof(IMsTokensManager)) as IMsTokensManager;
            }

            if (_notificationService == null)
            {
                _notificationService = _serviceProvider.GetService(typeof(INotifyService)) as INotifyService;
            }

            if (_securityService == null)
            {
                _securityService = _serviceProvider.GetService(typeof(ISecurityService)) as ISecurityService;
            }

            if (_networkService == null)
            {
                _networkService = _serviceProvider.GetService(typeof(INetworkService)) as INetworkService;
            }

            if (_softwareService == null)
            {
                _softwareService = _serviceProvider.GetService(typeof(ISoftwareService)) as ISoftwareService;
            }

            if (_httpClientFactory == null)
            {
                _httpClientFactory = _serviceProvider.GetService(typeof(System.Net.Http.IHttpClientFactory)) as System.Net.Http.IHttpClientFactory;
            }
            
        }
        /// <summary>
        /// Writes one file per command into the results folder: a blank first line, the arguments
        /// joined by commas, then the result. Any error, including creating the folder, is logged
        /// at debug level and swallowed, so saving a copy cannot fail the command.
        /// </summary>
        private static void SaveAndRotateLocalCommandResults(string oldFolderPath, string baseName, string[]? parameters, string result, ILogger? logger)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(oldFolderPath))
                {
                    // Holds the result serialized as a JSON string, not the parameters: the text
                    // ok is stored as "ok" with quotes, and line breaks inside it become \n
                    // escapes.
                    var parametersStr = JsonConvert.SerializeObject(result, Formatting.None);
                    // For arguments ["a","b"] and result ok the content is a line break, a,b,
                    // another line break, then "ok".
                    var fileContent = $"{Environment.NewLine}{string.Join(",", parameters ?? Array.Empty<string>())}{Environment.NewLine}{parametersStr}";
                    if (!Directory.Exists(oldFolderPath))
                    {
                        Directory.CreateDirectory(oldFolderPath);
                    }
                    // The name is the sanitized command name, a hyphen, the UTC time as
                    // hyphen-separated year, month, day, hour, minute, second and hundredths, then
                    // .json.
                    File.WriteAllText(Path.Combine(oldFolderPath, $"{ToFileNamePart(baseName)}-{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss-ff}.json"), fileContent);
                }
            }
            catch(Exception exc)
            {
                logger?.Debug(exc, Resources.Error_Cant_create_folder + oldFolderPath);
            }

        }

        /// <summary>
        /// Replaces each character the platform forbids in file names, plus both directory
        /// separators, with an underscore, keeping the length the same; null becomes an empty
        /// string. Example: Get/Tasks becomes Get_Tasks.
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            var chars = (name ?? string.Empty).ToCharArray();
            var invalid = Path.GetInvalidFileNameChars();
            for (var i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == Path.DirectorySeparatorChar || chars[i] == Path.AltDirectorySeparatorChar)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Only cancels the shared token, so running commands that watch it can stop; the cached
        /// services are not released here.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
        }
    }
}
