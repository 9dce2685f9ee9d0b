/*
 * Lists installed macOS applications and deletes one on request, as a data provider that answers
 * named commands. GetInfo turns what ApplicationsReader returns into a sorted SoftwareInfo array
 * cached in SoftwareInfos, and the two info handlers reuse that cache for ten minutes after
 * DateTime. An uninstall is accepted only for a path present in that list and is done by a bash
 * script that deletes the path. Each stage is stored as UninstallStatus under _statusLocker, where
 * GetCurrentAsyncOperationStatus reads it. GetInfo(true) needs the reader that Initialization
 * creates.
 */
using CYRORIO.macOS.Common;
using CYRORIO.Plugin.Commands.Model;
using Command = CYRORIO.Plugin.Commands.Model.Command;
using CYRORIO.Stat.Models.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class Software : CYRORIO.DataProvider.DataProvider
    {
        public ApplicationsReader ApplicationsReader { get; set; }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class UninstallProductResult
        {
            public bool IsCompletedSuccessfully { get; set; }
            public bool IsRebootRequired { get; set; }
            public string ErrorMessage { get; set; }
        }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public class CommandExecutionStatus
        {
            public Command Command { get; set; }
            public IReadOnlyCollection<string> History { get; set; }
            public CommandExecutionStatusState State { get; set; }
            public object Result { get; set; }
        }

        [Obfuscation(Exclude = true, ApplyToMembers = true)]
        public enum CommandExecutionStatusState
        {
            Running,
            Succeeded,
            Failed,
            Cancelled
        }

        /// <summary>
        /// Latest stage of the most recent uninstall. SetStatus replaces it with a new object
        /// instead of changing it, and it is read and written only under _statusLocker.
        /// </summary>
        public CommandExecutionStatus UninstallStatus { get; private set; }

        private readonly object _statusLocker = new object();

        /// <summary>
        /// Time of the last timed refresh; the info handlers compare it with now to choose between
        /// the cache and a fresh read.
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Starts empty, so the first info request always triggers a full read.
        /// </summary>
        public SoftwareInfo[] SoftwareInfos { get; set; } = Array.Empty<SoftwareInfo>();

        /// <summary>
        /// Serialises full refreshes in GetInfo; it is separate from _statusLocker, so status
        /// queries never wait on an application scan.
        /// </summary>
        private object _Lock = new Object();

        public Software(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;
        }

        public override void Initialization()
        {
            // Static flag on the base DataProvider type, so setting it affects every provider of
            // that type, not only this instance.
            CYRORIO.DataProvider.DataProvider.PermissionsCheckingOff = false;
            DateTime = DateTime.Now;
            ApplicationsReader = new ApplicationsReader(this);
        }

        public override void Terminate()
        {
        }

        public override void RegisterHandlers()
        {
            // Empty cache means a fresh read without touching DateTime; otherwise a read happens
            // only once ten minutes have passed. Example: DateTime 12:00, a call at 12:05 returns
            // the cache, and a call at 12:11 sets DateTime to 12:11 and rescans.
            base.RegisterHandler("ScheduledCall", (command, response) =>
            {
                if (SoftwareInfos.Length == 0)
                    return GetInfo(true);

                if (DateTime.Now.Subtract(DateTime) < new TimeSpan(0, 10, 0)) //10 min
                    return GetInfo(false);

                DateTime = DateTime.Now;
                return GetInfo(true);
            });

            // Same caching rule as ScheduledCall.
            base.RegisterHandler("GetInfo", (command, response) =>
            {
                if (SoftwareInfos.Length == 0)
                    return GetInfo(true);

                if (DateTime.Now.Subtract(DateTime) < new TimeSpan(0, 10, 0)) //10 min
                    return GetInfo(false);

                DateTime = DateTime.Now;
                return GetInfo(true);
            });

            // Without any uninstall so far, the response goes back with no data.
            base.RegisterHandler("GetCurrentAsyncOperationStatus", (command, response) =>
            {
                lock (_statusLocker)
                {
                    if (UninstallStatus != null)
                        response.SetData(UninstallStatus);
                    return response;
                }
            });

            // The IDENTIFYINGNUMBER value is the application path that GetInfo stored as
            // IdentifyingNumber. Uninstall runs to completion before this handler returns.
            base.RegisterHandler("UninstallProduct", (command, response) =>
            {
                Information("SoftwareCommandID.UninstallProduct handler call..");
                var pkgsummaryCommandParameter = command.Find("IDENTIFYINGNUMBER");
                Information(pkgsummaryCommandParameter.ToString());

                Uninstall(command, response, pkgsummaryCommandParameter.Value);

                return response;
            });
        }

        public void Uninstall(Command command, Response response, string path)
        {
            try
            {
                Information($"Uninstall {path} call...");

                // Running carries no result, so SetStatus only records the stage and reports
                // nothing outward yet.
                SetStatus(command, response, CommandExecutionStatusState.Running, null);

                // A path outside the known list throws here and ends in the Failed branch, so
                // nothing is deleted.
                if (!IsKnownApplicationPath(path))
                    throw new InvalidOperationException($"{path} is not an installed application.");

                command.ExternalContext?.RegisterMessage(command.TaskID, $"Start to uninstall package {path}.");

                UninstallScriptLaunch(path, command);

                string msg = $"{path} was successfully uninstalled.";
                Information(msg);

                SetStatus(command, response, CommandExecutionStatusState.Succeeded, new UninstallProductResult
                {
                    ErrorMessage = msg,
                    IsCompletedSuccessfully = true
                });
            }
            catch (Exception ex)
            {
                Error(ex);
                // Only one level is unwrapped, so the reported message comes from the inner
                // exception when there is one.
                if (ex.InnerException != null)
                    ex = ex.InnerException;

                SetStatus(command, response, CommandExecutionStatusState.Failed, new UninstallProductResult
                {
                    ErrorMessage = $"Failed to uninstall {path}. {ex.Message}",
                    IsCompletedSuccessfully = false
                });
            }
        }

        public void UninstallScriptLaunch(string path, Command command)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Each single quote becomes end quote, escaped quote, reopen quote, so a path such
                // as a'b is passed to rm as 'a'\''b' and stays one argument.
                var quotedPath = path?.Replace("'", "'\\''");

                sb.AppendLine(@"#!/bin/bash")
                  .Append($@"rm -rf '{quotedPath}'");

                var scriptLauncher = new CYRORIO.Plugins.Extensions.ScriptLauncher.ScriptLauncher(this);
                scriptLauncher.Run(sb.ToString(), command);
            }
            catch (Exception ex)
            {
                Error(ex);
                throw;
            }
        }

        /// <summary>
        /// A path counts as known if it is in the cached list or, failing that, in a fresh scan;
        /// the second case forces GetInfo(true) and replaces SoftwareInfos.
        /// </summary>
        private bool IsKnownApplicationPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            // Matching is exact and case-sensitive against IdentifyingNumber, which holds the
            // application path.
            bool Listed(SoftwareInfo[] infos) => infos != null && infos.Any(i => string.Equals(i.IdentifyingNumber, path, StringComparison.Ordinal));
            return Listed(SoftwareInfos) || Listed(GetInfo(true));
        }

        private void SetStatus(Command command, Response response, CommandExecutionStatusState status, UninstallProductResult result)
        {
            lock (_statusLocker)
            {
                // History is a new empty queue each time, so nothing carries over between stages.
                UninstallStatus = new CommandExecutionStatus
                {
                    Command = command,
                    History = new System.Collections.Concurrent.ConcurrentQueue<string>(),
                    Result = result,
                    State = status
                };
            }

            // Only final stages carry a result; the Running call stops here.
            if (result == null)
                return;

            response.SetData(result);

            // The serialised response travels with the success or failure report. Other states are
            // never reported to ExternalContext.
            string jresponse = System.Text.Json.JsonSerializer.Serialize(response, JsonSerializerOptions);
            if (status == CommandExecutionStatusState.Succeeded)
                command.ExternalContext?.RegisterSuccessResult(command.TaskID, result.ErrorMessage, "Operation completed", false, command.AsyncID, null, jresponse);
            else if (status == CommandExecutionStatusState.Failed)
                command.ExternalContext?.RegisterFailureResult(command.TaskID, result.ErrorMessage, result.ErrorMessage, "Operation failure", false, command.AsyncID, null, jresponse);
        }

        /// <summary>
        /// With update false the cached array is returned as is, even when it is empty.
        /// </summary>
        public SoftwareInfo[] GetInfo(bool update)
        {
            if (!update)
                return SoftwareInfos;


            lock (_Lock) // lock for possible simultaneous delayed plugin call and update by timer 
            {
                List<SoftwareInfo> softwareInfoList = new List<SoftwareInfo>();
                // Sorting by Name puts equal names next to each other, which the duplicate counter
                // below depends on.
                var appDescriptorList = ApplicationsReader.Read().OrderBy(x => x.Name).ToList();

                int count = 0;
                string previoustName = string.Empty;
                foreach (var appDescriptor in appDescriptorList)
                {
                    // Only named entries whose path contains "Applications" in any letter case are
                    // kept; skipped entries leave the counter unchanged.
                    if (!string.IsNullOrEmpty(appDescriptor.Name) && appDescriptor.Path.Contains("Applications", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (previoustName == appDescriptor.Name)
                            count++;
                        else
                        {
                            count = 0;
                            previoustName = appDescriptor.Name;
                        }

                        // Repeated names get a running suffix: three entries named Foo become Foo,
                        // Foo [1] and Foo [2].
                        SoftwareInfo softwareInfo = new SoftwareInfo();
                        if (count == 0)
                            softwareInfo.Name = previoustName;
                        else
                            softwareInfo.Name = previoustName + $" [{count}]";

                        softwareInfo.Version = appDescriptor.Version;
                        try
                        {
                            // Removes every non-word character, so "Mac App Store" becomes
                            // MacAppStore. A null ObtainedFrom makes Regex.Replace throw; the
                            // error is logged and Vendor stays unset.
                            softwareInfo.Vendor = Regex.Replace(appDescriptor.ObtainedFrom, @"\W+", "", RegexOptions.IgnoreCase);
                            if (softwareInfo.Vendor.Equals("unknown", StringComparison.InvariantCultureIgnoreCase) || softwareInfo.Vendor.Equals("identified_developer", StringComparison.InvariantCultureIgnoreCase))
                                softwareInfo.Vendor = string.Empty;
                        }
                        catch (Exception ex)
                        {
                            Information("Vendor converting error: " + ex.Message, true);
                        }
                        softwareInfo.IdentifyingNumber = appDescriptor.Path;

                        softwareInfoList.Add(softwareInfo);
                    }
                }

                // The whole array is swapped in one assignment, so readers without the lock see
                // either the old list or the new one.
                SoftwareInfos = softwareInfoList.ToArray();
                return SoftwareInfos;
            }
        }
    }
}
