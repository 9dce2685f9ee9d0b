using System;
using System.Windows;
using TorbeRo.Base.CommandLine;
using TorbeRo.Shared;
using CYRORIO.Agent.Feedback;
using CYRORIO.Agent.Feedback.Options;
using CYRORIO.Agent.Feedback.Services;
using CYRORIO.Agent.Settings.Options;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.TrayApp;
using CYRORIO.TrayApp.Properties;
using CYRORIO.TrayApp.Utils;
using CYRORIO.TrayApp.ViewModel;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Serilog;
using Microsoft.Extensions.DependencyModel;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Configuration.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Utils.Platform.Windows;
using CYRORIO.Agent.Constants;
using SELLARIO.Configuration;
using CYRORIO.Agent.Common.Models;
using CYRORIO.Agent.Common;
using Microsoft.Extensions.Configuration.Memory;

namespace CYRORIO.TrayApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Main program method for starting app in different modes
        /// </summary>
        internal static int RunApplicationCode(string[] args, Serilog.ILogger bootLogger)
        {
            // Only the first set switch is acted on, checked in the order stop, start, send logs.
            // Exit codes are 0 on success, 1 when the command threw, and 3 when no known switch
            // was given.
            var startParams = new CLParameterCollection() { CollectionName = "TrayApp Commands:" };
            var stopSerice = new CLParameter("/stopservice", "Stop service");
            startParams.Add(stopSerice);
            var startService = new CLParameter("/startservice", "Start service");
            startParams.Add(startService);
            var sendLog = new CLParameter("/sendlog", "Send diagnostic logs");
            startParams.Add(sendLog);
            startParams.Parse(args);

            // Program.Logger must already be assigned, because every branch writes to it as well
            // as to the boot logger.
            if (stopSerice.IsSet)
            {
                try
                {
                    bootLogger.Information("Processing command '" + stopSerice.Descritpion + "'...");

                    Program.Logger.Information("Stop service");
                    AgentService.Instance.StopService();
                    bootLogger.Information("Command '" + stopSerice.Descritpion + "' completed successfully.");
                    return 0;
                }
                catch (Exception ex)
                {
                    bootLogger.Error(ex, "Command '" + stopSerice.Descritpion + "' completed with error.");
                    Program.Logger.Error(ex, "Elevated stop service");
                    return 1;
                }
            }

            if (startService.IsSet)
            {
                try
                {
                    bootLogger.Information("Processing command '" + startService.Descritpion + "...'");

                    Program.Logger.Information("Start service");

                    AgentService.Instance.StartService();

                    bootLogger.Information("Command '" + startService.Descritpion + "' completed successfully.");

                    return 0;
                }
                catch (Exception ex)
                {
                    bootLogger.Error(ex, "Command '" + startService.Descritpion + "' completed with error.");

                    Program.Logger.Error(ex, "Elevated start service");
                    return 1;
                }
            }

            if (sendLog.IsSet)
            {
                try
                {
                    bootLogger.Information("Processing command '" + sendLog.Descritpion + "...'");

                    Program.Logger.Information("Elevated send logs");
                    var feedBackConfig = new FeedbackConfig();

                    feedBackConfig.AppendRecipients = true;

                    if (args.Length > 1)
                    {
                        feedBackConfig.Email = args[1];
                    }

                    if (args.Length > 2)
                    {
                        feedBackConfig.Text = args[2];
                    }

                    if (args.Length > 3)
                    {
                        // Convert.ToBoolean accepts only "true" or "false", in any case; any other
                        // value throws FormatException, so the command returns 1.
                        feedBackConfig.SendToEmail = Convert.ToBoolean(args[3]);
                    }
                    else
                    {
                        // With no explicit flag, mail goes to the user only when an address was
                        // given.
                        feedBackConfig.SendToEmail = !string.IsNullOrWhiteSpace(feedBackConfig.Email);
                    }

                    if (args.Length > 4)
                    {
                        feedBackConfig.SendToSupport = Convert.ToBoolean(args[4]);
                    }
                    else
                    {
                        // Support receives the logs by default unless args[4] says otherwise.
                        feedBackConfig.SendToSupport = true;
                    }

                    // The exit code is returned only after this call comes back, so it reflects
                    // whether sending threw.
                    Program.FeedbackService.SendSynchronously(feedBackConfig);
                    bootLogger.Information("Command '" + sendLog.Descritpion + "' completed successfully.");

                    return 0;
                }
                catch (Exception ex)
                {
                    bootLogger.Error(ex, "Command '" + sendLog.Descritpion + "' completed with error.");

                    Program.Logger.Error(ex, "Elevated send logs error");
                    return 1;
                }
            }

            return 3;
        }

        /// <OnStart>
        /// запускаем наше приложение
        /// </OnStart>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Subscribed before the tray context is built, so errors escaping its setup are logged
            // too.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            var appCtx = new TrayApplicationContext();
        }

        private static void ShowExceptionDetailsDialog(Exception exception)
        {
            // A failure while showing the dialog is swallowed so the unhandled-exception handler
            // cannot itself throw.
            try
            {
                WpfHelper.InvokeMethod(() =>
                {
                    var vm = new DiagnosticControlVM();

                    vm.ShowMessageBox(new ViewModel.MessageBoxParameters
                    {
                        OwnerWindow = null,
                        MessageText = exception.Message,
                        Caption = CYRORIO.TrayApp.Properties.Resources.ErrorOccurred,
                        MessageBoxButton = MessageBoxButton.OK,
                        MessageBoxImage = MessageBoxImage.Error,
                    });
                });
            }
            catch
            {
                // ignore any exception to bypass native dialog
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A thrown object that is not an Exception has no message for the dialog, so it is
            // only logged through its string form.
            if (e.ExceptionObject is Exception exception)
            {
                Program.Logger.Error(exception, "Unhandled current domain exception occurs");
                ShowExceptionDetailsDialog(exception);
            }
            else
                Program.Logger.Error($"Unhandled current domain exception occurs: {e.ExceptionObject}");
        }
    }
}
