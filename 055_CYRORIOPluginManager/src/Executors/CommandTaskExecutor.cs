/*
 * Runs one plugin task as a one-off command instead of on a schedule, with start and completion
 * notifications around it. The constructor turns scheduling off on the task, and Init reads the
 * command name from it. Run resets the result fields and awaits the task. On success it copies the
 * task's async mode, result and freshness flag; on failure it stores a prefixed error string
 * instead. Disposal of the task then starts in the background without being awaited. The
 * completion event carries whatever was captured, and the executor state is set to Stopped in
 * every case.
 */
namespace CYRORIO.Plugin.Manager.Executors
{
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    using CYRORIO.Plugin.Manager.Enums;
    using CYRORIO.Plugin.Manager.EventArgs;
    using CYRORIO.Plugin.Manager.Models;
    using CYRORIO.Utils.Exceptions;
    using CYRORIO.Utils.Helpers;

    using System.Diagnostics;

    /// <summary>
    /// Class CommandTaskExecutor
    /// </summary>
    public class CommandTaskExecutor : TaskExecutorBase
    {
        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="task"></param>
        /// <param name="loggerFactory"></param>
        public CommandTaskExecutor(DynamicPluginTask task, ILoggerFactory loggerFactory)
            : base(task, loggerFactory)
        {
            // Schedule mode is switched off so the wrapped task runs only when this executor
            // invokes it.
            this.Task.SetScheduleMode(false);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Наименование команды
        /// </summary>
        public string Name { get; private set; }

        #endregion


        #region Methods

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void Init()
        {
            // Name stays null until Init is called.
            this.Name = this.Task.GetCommandTaskName();
        }

        /// <summary>
        /// Запуск таска плагина
        /// </summary>
        /// <param name="args"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override async Task Run(string[] args = null, CancellationToken cancellationToken = default)
        {
            // Any exception escaping the three inner stages is logged here, and the finally block
            // still marks the executor Stopped.
            try
            {
                // Оповещаем о старте таска плагина
                try
                {
                    // A failure to notify is logged but does not stop the run. AsyncMode is
                    // reported before it is reset below, so it carries the value left from the
                    // previous run.
                    this.RaiseTaskStarted(new PluginTaskStartedEventArgs(this.Task.GetTaskGuid(), this.Task.PluginData, this.AsyncMode, new Dictionary<string, string>()
                        {
                            { Constants.LOG_TRACE_FLAG, $"{true}" },
                        }));
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    this.Logger.Error(ex, $"{this.Task.PluginData.Name} -> {this.TaskGuid} ошибка при оповещении о старте таска плагина!");
                }

                // Запуск таска плагина
                try
                {
                    // Запускаем таск плагина
                    this.AsyncMode = false;
                    // Clearing these keeps a previous run's values out of this run's completion
                    // event.
                    this.Result = null;
                    this.ResultActual = false;
                    this.Error = false;
                    this.Exception = null;
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Запускаем выполнение таска плагина");
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    // If this is cancelled, the empty catch swallows it, so the completion event
                    // reports a null result, no error and AsyncMode false.
                    await this.Task.Run(args, cancellationToken);
                    stopwatch.Stop();
                    // The mode, result and freshness flag are read only after the task finishes,
                    // because they come from that run.
                    this.AsyncMode = this.Task.GetAsyncMode();
                    this.Result = this.Task.GetResultAsObject();
                    this.ResultActual = this.Task.GetResultActual();
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Выполнили таск плагина -> результат актуален -> {this.ResultActual}");
                    // The time is taken in whole milliseconds. A 45000 ms run exceeds the 30000 ms
                    // limit and logs a warning showing 00:00:45.
                    var timeSpan = TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds);
                    if (timeSpan.TotalMilliseconds > 30000)
                        this.Logger.Warning($"{this.Task.PluginData.Name} -> {this.TaskGuid} Выполнение операции в таске плагина заняло слишком много времени -> {timeSpan}");
                    stopwatch = null;
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    this.Logger.Error(ex, $"{this.Task.PluginData.Name} -> {this.TaskGuid} ошибка при запуске таска плагина!");
                    this.AsyncMode = this.Task.GetAsyncMode();
                    // Only the exact runtime type name is compared, so a subclass of
                    // ProblemException gets the error_unknown prefix. In both branches the whole
                    // exception is serialized as JSON after the prefix.
                    if (ex.GetType().Name == typeof(ProblemException).Name)
                        this.Result = $"error:{JsonConvert.SerializeObject(ex)}";
                    else
                        this.Result = $"error_unknown:{JsonConvert.SerializeObject(ex)}";
                    // The error string is flagged as an actual result so consumers treat it as
                    // this run's outcome.
                    this.ResultActual = true;
                    this.Error = true;
                    this.Exception = ex;
                }
                finally
                {
                    // Останавливаем таск плагина в фоне
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Останавливаем в фоне таск плагина");
                    // Disposal is fire-and-forget after both success and failure. The completion
                    // event may be raised before it finishes, and its exceptions are not observed
                    // here.
                    _ = System.Threading.Tasks.Task.Run(this.DisposeTask);

                    // Оповещаем об попытке остановки таска плагина
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Попытка остановки таска плагина");
                }

                // Оповещаем о завершении таска плагина
                try
                {
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Оповещаем о завершении таска плагина");
                    // Reports the values set above: the task's result, the error string, or the
                    // reset values after cancellation.
                    this.RaiseTaskCompleted(new PluginTaskCompletedEventArgs(this.Task.GetTaskGuid(), this.Task.PluginData, this.AsyncMode, this.Result, this.Error, this.Exception, new Dictionary<string, string>()
                        {
                            { Constants.LOG_TRACE_FLAG, $"{true}" },
                        })); // Оповещаем об завершении таска плагина
                    this.Logger.Debug($"{this.Task.PluginData.Name} -> {this.TaskGuid} Оповестили о завершении таска плагина");
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    this.Logger.Error(ex, $"{this.Task.PluginData.Name} -> {this.TaskGuid} ошибка при оповещении о завершении таска плагина!");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex, $"{this.Task.PluginData.Name} -> {this.TaskGuid} ошибка при выполнении таска плагина!");
            }
            finally
            {
                // Runs even if notifications or disposal scheduling threw, so the executor never
                // stays in a running state.
                this.State = PluginTaskExecutorState.Stopped;
            }
        }

        #endregion
    }
}
