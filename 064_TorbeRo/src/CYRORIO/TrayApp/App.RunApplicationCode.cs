using System;
using TorbeRo.Base.CommandLine;
using CYRORIO.Agent.Common.Models;
using CYRORIO.TrayApp.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.TrayApp
{
    /// <summary>The switches of the elevated self-restart (no WPF here, so the tests build this part alone).</summary>
    public partial class App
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
    }
}
