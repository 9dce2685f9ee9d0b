/*
 * Dispatches each command to its registered handler according to its launch type. Sync and Local
 * commands run on the caller's thread, Async commands go into a queue, and self-processing async
 * commands start on a pool thread at once. A loop started by the constructor takes queued commands
 * one at a time and sets the processing lock before each; only the job end or error callbacks that
 * the constructor installs on the provider clear that lock. Those callbacks forward progress,
 * data, completion and failure to the host context under one shared lock. Handler failures become
 * an error response that goes through the same error callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYRORIO.Root;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.DataProvider
{
    public class CommandLauncher : Common
    {
        /// <summary>
        /// Kept so the constructor can install the job callbacks on it and so a failing handler can
        /// call its error callback.
        /// </summary>
        private DataProvider Provider { get; set; }
        /// <summary>
        /// Shared by every RunSync call, so Sync commands arriving on different threads run their
        /// handlers one after another.
        /// </summary>
        private object _RunSyncLocker = new object();
        /// <summary>
        /// Held by all four job callbacks, so messages from jobs running at the same time reach the
        /// host one at a time.
        /// </summary>
        private readonly object _AsyncHandlersLocker = new object();

        /// <summary>
        /// Reset at the start of each CallCommandHandler call and set when the handler throws; this
        /// one field serves every command.
        /// </summary>
        public System.Exception CommandHandlerException { get; set; }

        /// <summary>
        /// Must exist before the polling loop starts, which is why the constructor creates it
        /// first.
        /// </summary>
        public AsyncProcessingLocker ProcessingLocker { get; set; }
                
        /// <summary>
        /// A plain queue; RunAsync and the poller both lock on the queue object itself around
        /// Enqueue and Dequeue.
        /// </summary>
        public Queue<Command> AsyncCommandsQueue { get; set; } = new System.Collections.Generic.Queue<Command>();

        /// <summary>
        /// Keyed by command Id; CallCommandHandler looks handlers up here, and DataProvider checks
        /// that an Id is present before it dispatches.
        /// </summary>
        public Dictionary<string, CommandHandler> CommandHandlers { get; set; } = new System.Collections.Generic.Dictionary<string, CommandHandler>();
        
        public CYRORIO.Plugin.Base.Models.PluginTaskResult GetInfoOrScheduledLastResult { get; set; } = new PluginTaskResult(new object[0]);

        //-----------------------------------------------------------------------------------
        public CommandLauncher(DataProvider dataProvider) : base(dataProvider)
        {
            Provider = dataProvider;
            ProcessingLocker = new AsyncProcessingLocker(this);
            
            // Installs the four job callbacks on the provider before any command can run, then
            // starts the poller, which runs until the token is cancelled.
            LinkAsyncHandlers();
            StartAsyncCommandsQueuePolling();
        }
    
        /// <summary>
        /// Static, so one interceptor serves every launcher; when it returns a non-null result, Run
        /// returns that result and no handler is dispatched.
        /// </summary>
        public static Func<PluginTaskCommon, Command, PluginTaskResult> InterceptingHandler { get; set; }

        //-----------------------------------------------------------------------------------
        public PluginTaskResult Run(
            PluginTaskCommon task,
            Command command
        )
        {
            var result = CommandLauncher.InterceptingHandler?.Invoke(task, command);

            PluginTaskResult taskResult = null;
            if (result != null) 
                return result;

            // A LaunchType outside these cases leaves taskResult null and runs nothing. A Local command is
            // answered at once from the provider's own state, as SyncSelfProcessing is.
            switch (command.LaunchType)
            {
                case LaunchType.Sync:
                    taskResult = RunSync(command);
                    break;
                case LaunchType.SyncSelfProcessing:
                case LaunchType.Local:
                    taskResult = RunSyncWithOutQueue(command);
                    break;
                case LaunchType.Async: 
                    // The result returned on this path only carries the AsyncID; the handler's
                    // outcome arrives later through the job callbacks.
                    task.SetAsyncMode();
                    taskResult = RunAsync(command);
                    break;
                case LaunchType.AsyncSelfProcessing: 
                    task.SetAsyncMode();
                    taskResult = RunAsyncWithOutQueue(command);
                    break;
            }
            return taskResult;
        }
        //-----------------------------------------------------------------------------------
        public PluginTaskResult RunSync(Command command)
        {
            lock (_RunSyncLocker)
            {
                Information(command?.UnitedID + "[CALL]");
                return CallCommandHandler(command);
            }
        }
        //-----------------------------------------------------------------------------------
        public PluginTaskResult RunSyncWithOutQueue(Command command)
        {
            // No lock here, so several self-processing or Local commands can run their handlers at
            // the same time.
            Information(command?.UnitedID + "[CALL]" );
            return CallCommandHandler(command);
        }
        //-----------------------------------------------------------------------------------
        public PluginTaskResult RunAsync(Command command)
        {
            Information(command?.UnitedID + "[CALL]" );
            // The same object the poller locks when it dequeues.
            lock (AsyncCommandsQueue)
            {
                AsyncCommandsQueue.Enqueue(command);
            }
            // Returns at once with the text AsyncID = and the id, e.g. "AsyncID = 42" for AsyncID
            // 42; the handler runs later from the poller.
            return new PluginTaskResult("AsyncID = " + command.AsyncID)
            {
                AuditText = command.AuditText
            };
        }
        //-----------------------------------------------------------------------------------
        public PluginTaskResult RunAsyncWithOutQueue(Command command)
        {
            Information(command?.UnitedID + "[CALL]" );

            // Fire and forget: the handler's result is discarded, and failures reach the host only
            // through the error callback in CallCommandHandler. The processing lock is neither set
            // nor cleared on this path.
            Task.Run(() =>
            {
                CallCommandHandler(command);
            });

            return new PluginTaskResult("AsyncID = " + command.AsyncID)
            {
                AuditText = command.AuditText
            };
        }
        //-----------------------------------------------------------------------------------
        public void StartAsyncCommandsQueuePolling()
        {
            Task.Run(() =>
            {
                try
                {
                    Information("[QUEUE] Start");
                    // Polls once per second until the provider's token (given at Load) is
                    // cancelled.
                    while (!CancellationToken.IsCancellationRequested)
                    {
                        // Skips the turn while a previous queued command still holds the lock.
                        if (AsyncCommandsQueue.Count > 0 && !ProcessingLocker.IsLocked())
                        {
                            Command command;
                            lock (AsyncCommandsQueue)
                            {
                                // Dequeue happens under the same lock RunAsync uses for Enqueue.
                                command = AsyncCommandsQueue.Dequeue();
                            }
                            Information("[QUEUE] Next command from queue");
                            // Set before the handler runs and not cleared here. The job end or
                            // error callback clears it, so the next queued command waits until the
                            // current one reports its end or failure.
                            ProcessingLocker.Lock();
                            try
                            {
                                CallCommandHandler(command);
                            }
                            catch (Exception ex)
                            {
                                Error(ex);
                            }
                        }
                        // Sleeps after every pass, so at most one queued command starts per
                        // second.
                        Sleep(1000);
                    }
                    // Reached only when the loop ends because the token was cancelled.
                    Information("[QUEUE] Cancellation requested");
                }
                catch (Exception ex)
                {
                    // An exception that escapes the loop body ends polling for good, and Async
                    // commands queued after that are never taken.
                    Error(ex);
                }

            });
        }
        //-----------------------------------------------------------------------------------
        private void LinkAsyncHandlers()
        {
            // Each callback takes the payload, a raw form of it and the command. The command may
            // be null when no async channel exists, and then only a log line is written.
            Provider.JobProgressCallback = (data, rawData, command) =>
            {
                lock(_AsyncHandlersLocker)
                { 
                    // The cast runs before the checks and outside the try, so data must be a
                    // string or null.
                    string strData = (string)data;
                    if (command != null && data != null)
                    {
                        try
                        {
                            
                            // Progress text goes to the task's message, not to the async channel.
                            ExternalContext.RegisterMessage(command.TaskID, strData);

                            Information(command?.UnitedID + "[JOB][PROGRESS][Reg.Msg.]" + strData);
                        }
                        catch (Exception ex)
                        {
                            Error(command?.UnitedID + "[JOB][PROGRESS] Exception", ex);
                        }
                    }
                    else
                        Information($"{command?.UnitedID}[JOB][PROGRESS] Command is null (async channel is not exists): data ({strData?.Length} bytes) not sending.");

                }
            };
            Provider.NewResultCallback = (data, rawData, command) =>
            {
                lock(_AsyncHandlersLocker)
                {
                    // Serialized before the null check, so the log line below can report its
                    // length even when nothing is sent.
                    string strData = Serialize(data);
                    if (command != null && data != null)
                    {
                        if (data != null)
                        {
                            try
                            {
                                // Sends the data on the command's async channel, then sets the
                                // task message to Processing.
                                ExternalContext.RegisterChannelMessage(command.TaskID, command.AsyncID, "Command " + command.Id + " new data", strData);
                                ExternalContext.RegisterMessage(command.TaskID, "Processing");

                                Information(command?.UnitedID + "[JOB][NEW DATA][Reg.Chan.Msg][Reg.Msg]" + strData);
                            }
                            catch (Exception ex)
                            {
                                Error(command?.UnitedID + "[[JOB][NEW DATA] Exception", ex);
                            }
                        
                        }
                    }
                    else
                        Information($"{command?.UnitedID}[JOB][NEW DATA] Command is null (async channel is not exists): data ({strData?.Length} bytes) not sending.");
                }
            };
            Provider.JobEndCallback = (data, rawData, command) =>
            {
                lock(_AsyncHandlersLocker) 
                { 
                    string strData = Serialize(data);
                    // Unlike the progress and data callbacks, this one reports completion even
                    // when data is null; only the command has to be present.
                    if (command != null)
                    {
                        try
                        {
                            Information($"{command?.UnitedID}[JOB][END DATA] Group task command == {command.PrivateData?.GroupTaskCommand}");

                            // Group task commands finish the task with a success result built from
                            // the raw data, which must then be a string. Every other command gets
                            // a completion message on its async channel.
                            if (command.PrivateData?.GroupTaskCommand != true)
                            {
                                ExternalContext.RegisterChannelMessage(command.TaskID, command.AsyncID, "Operation completed", strData);

                                Information(command?.UnitedID + "[JOB][END DATA][Reg.Chan.Msg]" + strData); 
                            }
                            else
                            {
                                ExternalContext.RegisterSuccessResult(
                                    command.TaskID,
                                    (string)rawData,
                                    "Operation completed",
                                    command.MeaningfulResponse,
                                    command.AsyncID,
                                    "Operation completed",
                                    null);

                                Information(command?.UnitedID + "[JOB][END DATA][Reg.Succ.Res]" + strData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Error(command?.UnitedID + "[JOB][END DATA] Exception", ex);
                        }
                    }
                    else
                        Information($"{command?.UnitedID}[JOB][END DATA] Command is null (async channel is not exists): data ({strData?.Length} bytes) not sending.");
                
                    // Runs even when command is null or the send failed, so the queue never stays
                    // locked after a queued job ends.
                    if (command == null || command.LaunchType == LaunchType.Async)
                        ProcessingLocker.Unlock();
                }
            };
            Provider.JobErrorCallback = (data, rawData, command) =>
            {
                lock(_AsyncHandlersLocker) 
                { 
                    string strData = Serialize(data);
                    if (command != null)
                    {
                        try
                        {
                            Information($"{command?.UnitedID}[JOB][END DATA] Group task command == {command.PrivateData?.GroupTaskCommand}");

                            // Same split as the end callback: group task commands get a failure
                            // result, and others get a failure message on the channel.
                            if (command.PrivateData?.GroupTaskCommand != true)
                            {
                                ExternalContext.RegisterChannelMessage(command.TaskID, command.AsyncID, "Operation failure", strData);

                                Information(command?.UnitedID + "[JOB][ERROR][Reg.Chan.Msg]" + strData); 
                            }
                            else
                            {
                                // When called from CallCommandHandler, rawData is null, so a
                                // failed group command's result carries no raw text.
                                ExternalContext.RegisterFailureResult(
                                    command.TaskID,
                                    null,
                                    (string)rawData,
                                    "Operation failure",
                                    command.MeaningfulResponse,
                                    command.AsyncID,
                                    "Operation failure",
                                    null
                                );

                                Information(command?.UnitedID + "[JOB][ERROR][Reg.Fail.Msg]" + strData);
                            }
                        
                        }
                        catch (Exception ex)
                        {
                            Error(command?.UnitedID + "[JOB][ERROR] Exception", ex);
                        }
                    }
                    else
                        Information($"{command?.UnitedID}[JOB][ERROR] Command is null (async channel is not exists): data ({strData?.Length} bytes) not sending.");
                
                    // Also releases the queue after a failure of a queued command. This path is also
                    // reached from CallCommandHandler when a handler throws.
                    if (command == null || command.LaunchType == LaunchType.Async)
                        ProcessingLocker.Unlock();
                }
            };
        }

        //-----------------------------------------------------------------------------------
        protected PluginTaskResult CallCommandHandler(Command command)
        {
            // Stays null only if both the handler and the error recovery below throw.
            PluginTaskResult result = null;
            this.CommandHandlerException = null;

            Response responce = null;
            try
            {
                Information(command.UnitedID + "[HANDLER CALL]" );
                // The handler fills this response; on failure the same object becomes the error
                // payload.
                responce = new Response { Command = command };

                // An Id with no registered handler throws KeyNotFoundException from the indexer
                // here and takes the failure path.
                result = new PluginTaskResult(
                    CommandHandlers[command.Id](command,responce)
                )
                {
                    AuditText = command.AuditText
                };
            }
            catch (System.Exception ex)
            {
                this.CommandHandlerException = ex;
                Error(ex);
                try
                {
                    // If command was null, the first line of the try threw before responce was
                    // set. This line then throws too, the empty catch swallows it, and the method
                    // returns null.
                    responce.Status = "Error";
                    var dest = responce.SetData(ex.Message);
                    // Reports the failure to the host and releases the processing lock for
                    // queued commands.
                    Provider.JobErrorCallback(dest, null, command);
                    result = new PluginTaskResult(
                        dest
                    )
                    {
                        AuditText = command.AuditText
                    };
                }
                catch {}
            }

            return result;
        }
        //-----------------------------------------------------------------------------------
        public void RegisterHandler(string commandId, CommandHandler handler)
        {
            // Dictionary.Add throws ArgumentException for an Id that is already registered, so
            // each Id has exactly one handler.
            CommandHandlers.Add(commandId, handler);
        }

    }
}
