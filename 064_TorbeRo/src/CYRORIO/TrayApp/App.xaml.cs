/*
 * Starts the WPF tray application: OnStartup runs the base startup, subscribes a handler for
 * exceptions that no thread catches, and then creates a TrayApplicationContext. The handler logs
 * each such exception through the static Program.Logger. When the thrown object is an Exception,
 * it also shows the message in an error box built by DiagnosticControlVM.
 */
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
        /// <OnStart>
        /// запускаем наше приложение
        /// </OnStart>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The handler is attached before the tray context is created, so failures thrown while
            // that context is built are also logged. AppDomain.UnhandledException only reports the
            // failure; it does not stop the process from ending afterwards.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            var appCtx = new TrayApplicationContext();
        }

        private static void ShowExceptionDetailsDialog(Exception exception)
        {
            try
            {
                // The box is built and shown inside the delegate passed to WpfHelper.InvokeMethod.
                // The user sees only the exception's Message; the full exception, with its stack
                // trace, goes to the log in the caller.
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
            if (e.ExceptionObject is Exception exception)
            {
                // Program.Logger is a static field set outside this class, so it must be assigned
                // before any unhandled exception can reach this handler.
                Program.Logger.Error(exception, "Unhandled current domain exception occurs");
                ShowExceptionDetailsDialog(exception);
            }
            else
                Program.Logger.Error($"Unhandled current domain exception occurs: {e.ExceptionObject}");
        }
    }
}
