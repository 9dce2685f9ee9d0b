/*
 * Provides a logging, error-recording, callback and JSON helper base, which is wired to an
 * external agent context either through Init or through the constructor that copies a parent. Log
 * calls all end in RegisterEvent, which echoes to the console and forwards to the agent logger
 * depending on static switches shared by every instance. Failures inside logging fall back to
 * RegisterErrorToFile, which appends to the last-error file. Result, end, error and progress
 * notifications go to assignable delegates under one lock, and Serialize/Deserialize wrap
 * System.Text.Json, logging failures instead of throwing them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Threading;
using System.Collections.Concurrent;

using CYRORIO.Plugin.Commands;
using CYRORIO.Plugins.CommonDefines;

using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugin.Base.Wrappers;
using System.Text.Json.Serialization;

namespace CYRORIO.Root
{
    public partial class Common
    {

        #region STATICS

        /// <summary>
        /// Static, so it applies to every instance; Init reads it to decide whether LogEnabled is
        /// switched off.
        /// </summary>
        [JsonIgnore]
        public static bool TestModeWithoutAgent { get; set; } = false;
        [JsonIgnore]
        public static string NL { get; set; } = Environment.NewLine;
        /// <summary>
        /// Static and shared by all instances, so Init or the parentless constructor on any one
        /// instance changes logging for all of them.
        /// </summary>
        [JsonIgnore]
        public static bool LogEnabled { get; set; } = true;
        /// <summary>
        /// When on, RegisterEvent also writes each message to the console, independently of
        /// LogEnabled and the agent logger.
        /// </summary>
        [JsonIgnore]
        public static bool LogEchoToConsoleEnabled { get; set; } = false;
        /// <summary>
        /// Only consulted when console echo is on; it prints the bare message without the time,
        /// source and level prefix.
        /// </summary>
        [JsonIgnore]
        public static bool LogEchoToConsoleWithoutPrefixEnabled { get; set; } = false;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Stays null until Init receives a non-null context; RegisterEvent skips agent logging
        /// while it is null.
        /// </summary>
        [JsonIgnore]
        public LoggerWrapper ExternalLogger { get; set; }
        [JsonIgnore]
        public string SourceName { get; set; } = "Common";
        [JsonIgnore]
        public CancellationToken CancellationToken { get; set; }
        [JsonIgnore]
        public PluginTaskContextWrapper ExternalContext { get; set; }
        [JsonIgnore]
        public ReportRegistratorWrapper ExternalReportRegistrator { get; set; }
        [JsonIgnore]
        public ScheduleTaskManagerWrapper ExternalScheduleTaskManager { get; set; }

        /// <summary>
        /// Serializes appends to the last-error file from concurrent callers of
        /// RegisterErrorToFile.
        /// </summary>
        object _RootError = new object();
        /// <summary>
        /// One lock shared by all four On* notification methods, so callbacks of one instance never
        /// run concurrently with each other.
        /// </summary>
        object _Locker = new object();

        /// <summary>
        /// Output options: indented, camelCase property names, with non-ASCII characters written
        /// unescaped.
        /// </summary>
        [JsonIgnore]
        public JsonSerializerOptions JsonSerializerOptions { get; private set; } = new JsonSerializerOptions()
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        [JsonIgnore]
        object _SerializeLocker = new object();
        /// <summary>
        /// Input options accept property names in any letter case, so camelCase output from
        /// Serialize reads back into PascalCase properties.
        /// </summary>
        [JsonIgnore]
        public JsonSerializerOptions JsonDeserializerOptions { get; private set; } = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        [JsonIgnore]
        object _DeserializeLocker = new object();
        /// <summary>
        /// Set while GCLaunch is running, so that a call arriving in the meantime returns at once.
        /// </summary>
        bool _GCLaunchProcess = false;
        #endregion

        #region CTOR

        public Common()
        {

        }
        /// <summary>
        /// Inherits the parent's source name, token and context by running Init; with no parent it
        /// switches the shared LogEnabled off for every instance.
        /// </summary>
        public Common(Common parent)
        {
            if (parent != null && parent != null)
            {
                Init(parent.SourceName, parent.CancellationToken, parent.ExternalContext);
            }
            else
            {
                LogEnabled = false;
            }
        }
        /// <summary>
        /// Assigns the three values directly without calling Init, so the agent logger and the
        /// other wrappers stay null and LogEnabled is left unchanged.
        /// </summary>
        public static Common CreateNew(string logSourceName, CancellationToken cancellationToken, PluginTaskContextWrapper externalContext)
        {
            return new Common()
            {
                SourceName = logSourceName,
                CancellationToken = cancellationToken,
                ExternalContext = externalContext
            };
        }
        /// <summary>
        /// Инициализация логера в зависмости от полученных компонентов из внешнего агента
        /// </summary>
        public void Init(string logSourceName, CancellationToken cancellationToken, PluginTaskContextWrapper externalContext)
        {
            try
            {
                // Test mode disables agent logging; otherwise every Init call re-enables it,
                // overriding any earlier false.
                if (TestModeWithoutAgent)
                    LogEnabled = false;
                else
                    LogEnabled = true;

                SourceName = logSourceName;
                CancellationToken = cancellationToken;
                ExternalContext = externalContext;
                // The logger, report registrator and schedule manager wrappers are created only
                // when a context is supplied; otherwise they keep their previous values.
                if (ExternalContext != null)
                {
                    ExternalLogger = new LoggerWrapper(externalContext.GetLogger());
                    ExternalReportRegistrator = new ReportRegistratorWrapper(externalContext.GetReportRegistrator());
                    ExternalScheduleTaskManager = new ScheduleTaskManagerWrapper(externalContext.GetScheduleTaskManager());
                }

            }
            catch (Exception e)
            {
                // Any failure is recorded in the file rather than through the logger, since the
                // logger may not exist yet.
                RegisterErrorToFile("Common Init", e.Message);
            }
        }


        #endregion

        #region UTILS
        /// <summary>
        /// Пишет ошибку в файл с последней ошибкой, через который агент передает ее клиенту
        /// Ошибку при этом следует выводить как имя плагина и краткое текстовое описание
        /// </summary>
        /// <param name="title"> Имя плагина</param>
        /// <param name="data">Описание ошибки</param>
        public void RegisterErrorToFile(string title, string data = "")
        {
            // Any exception from the write is swallowed, so error recording never throws to its
            // caller.
            lock (_RootError)
            {
                try
                {
                    // Each entry carries the local time, this instance's SourceName and the
                    // caller's title ahead of the description.
                    File.AppendAllText(CommonPaths.LastRootErrorFile, $"[{DateTime.Now}][{SourceName}][{title}] {data}");
                }
                catch { }
            }
        }

        public void RegisterEvent(string message, EventLogEntryType messageType, bool asDebug = false, Exception exception = null)
        {
            // The prefix is at most four characters, e.g. SourceName "Common" becomes "Comm"; a
            // null or shorter name is used unchanged.
            string prefixed = SourceName;
            if (SourceName?.Length > 4)
                prefixed = SourceName.Substring(0, 4);
            try
            {
                // Non-debug messages get a one-letter level tag taken from the enum name, e.g.
                // Error gives "E" and Information gives "I".
                if (!asDebug)
                {
                    if (LogEchoToConsoleEnabled)
                    {
                        if(LogEchoToConsoleWithoutPrefixEnabled)
                            Console.WriteLine($"{message ?? ""}");
                        else
                            Console.WriteLine($"[{DateTime.Now}][{prefixed}][{Enum.GetName(typeof(EventLogEntryType), messageType).Substring(0, 1)}] {message}");
                    }
                    // Error-type messages go to LogError and every other type goes to
                    // LogInformation.
                    if (LogEnabled && ExternalLogger != null)
                    {
                        if (messageType == EventLogEntryType.Error)
                            ExternalLogger?.LogError("[" + prefixed + "] " + message);
                        else
                            ExternalLogger?.LogInformation("[" + prefixed + "] " + message);
                    }
                }
                else
                {
                    // Debug messages are tagged "DBG" and sent to LogDebug regardless of
                    // messageType.
                    DateTime logCurrDatetime = DateTime.Now;
                    if (LogEchoToConsoleEnabled)
                    {
                        if (LogEchoToConsoleWithoutPrefixEnabled)
                            Console.WriteLine($"{message} ");
                        else
                            Console.WriteLine($"[{logCurrDatetime}][{prefixed}][DBG] {message}");
                    }
                    if (LogEnabled && ExternalLogger != null)
                    {
                        ExternalLogger?.LogDebug("[" + prefixed + "] " + message);
                    }
                }
            }
            catch (Exception ex)
            {
                RegisterErrorToFile("RegEvent Call", ex.Message);
            }
        }

        #endregion

        #region CUSTOM LOGING METHODS

        /// <summary>
        /// Logs the exception together with the optional user message, then rethrows the same
        /// exception object; subclasses may override.
        /// </summary>
        public virtual void LogErrorAndThrow(Exception ex, string userMessage = null)
        {
            Error(userMessage, ex);
            throw ex;
        }

        public void Error(string description)
        {
            RegisterEvent($"{NL} ERROR: {description}", EventLogEntryType.Error);
        }
        public void Error(Exception ex)
        {
            try
            {
                if (ex != null)
                {
                    // A RootException additionally reports its Code; both branches include the
                    // inner exception's message and trace when present.
                    if (ex is RootException)
                        RegisterEvent($"{NL} EXCEPTION WITH ERROR CODE: {(ex as RootException)?.Code} " +
                            $"{NL} MESSAGE: {ex?.Message} " +
                            $"{NL} TRACE: {ex?.StackTrace} " +
                            $"{NL} INNER EXCEPTION MESSAGE: {ex?.InnerException?.Message} " +
                            $"{NL} TRACE: {ex?.InnerException?.StackTrace} ",
                            EventLogEntryType.Error);
                    else
                        RegisterEvent($"{NL} EXCEPTION: {ex?.Message} " +
                            $"{NL} TRACE: {ex?.StackTrace} " +
                            $"{NL} INNER EXCEPTION MESSAGE: {ex?.InnerException?.Message}" +
                            $"{NL} TRACE: {ex?.InnerException?.StackTrace} ",
                            EventLogEntryType.Error);
                }
            }
            catch (Exception ex1)
            {
                RegisterErrorToFile("Error call", ex1.Message);
            }

        }

        /// <summary>
        /// Reports only the outer exception's message and trace, not its inner exception; a null ex
        /// leaves those fields blank.
        /// </summary>
        public void Error(string description, Exception ex)
        {
            try
            {
                RegisterEvent($"{NL} ERROR: {description} " +
                    $"{NL} EXCEPTION MESSAGE: {ex?.Message}  " +
                    $"{NL} TRACE: {ex?.StackTrace}",
                    EventLogEntryType.Error);
            }
            catch (Exception ex1)
            {
                RegisterErrorToFile("Error call", ex1.Message);
            }
        }

        /// <summary>
        /// Virtual so that derived types can redirect informational output; asDebug routes the
        /// message to the debug channel.
        /// </summary>
        public virtual void Information(string information, bool asDebug = false)
        {
            try
            {
                RegisterEvent(information, EventLogEntryType.Information, asDebug);
            }
            catch (Exception ex)
            {
                RegisterErrorToFile("Information call", ex.Message);
            }
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Optional handler for new results; with no handler assigned, OnNewResult does nothing.
        /// </summary>
        [JsonIgnore]
        public Action<object /* data */, object /* rawData */, Command> NewResultCallback { get; set; }

        public void OnNewResult(object data, object rawData, Command command)
        {
            // A handler exception is logged and not propagated, so the caller continues after a
            // faulty callback.
            lock (_Locker)
            {
                try
                {
                    NewResultCallback?.Invoke(data, rawData, command);
                }
                catch (Exception ex)
                {
                    Error("OnNewResult call Error", ex);
                }
            }
        }
        [JsonIgnore]
        public Action<object /* data */, object /* rawData */, Command> JobEndCallback { get; set; }

        public void OnJobEnd(object data, object rawData, Command command)
        {
            lock (_Locker)
            {
                try
                {
                    JobEndCallback?.Invoke(data, rawData, command);
                }
                catch (Exception ex)
                {
                    Error("OnJobEnd call Error", ex);
                }
            }
        }

        [JsonIgnore]
        public Action<object /* data */, object /* rawData */, Command> JobErrorCallback { get; set; }

        public void OnJobError(object data, object rawData, Command command)
        {
            lock (_Locker)
            {
                try
                {
                    JobErrorCallback?.Invoke(data, rawData, command);
                }
                catch (Exception ex)
                {
                    Error("OnJobError call Error", ex);
                }
            }
        }
        [JsonIgnore]
        public Action<object /* data */, object /* rawData */, Command> JobProgressCallback { get; set; }

        public void OnJobProgress(object data, object rawData, Command command)
        {
            lock (_Locker)
            {
                try
                {
                    JobProgressCallback?.Invoke(data, rawData, command);
                }
                catch (Exception ex)
                {
                    Error("OnProgressError call Error", ex);
                }
            }
        }

        /// <summary>
        /// Returns null when serialization fails, after logging the exception; the lock keeps calls
        /// on one instance sequential.
        /// </summary>
        public string Serialize(object obj)
        {
            lock (_SerializeLocker)
            {
                string result = null;
                try
                {
                    result = JsonSerializer.Serialize(obj, JsonSerializerOptions);
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns default(T) when the JSON is invalid or null, after logging, so callers must
        /// check for null or default values.
        /// </summary>
        public T Deserialize<T>(string json)
        {
            lock (_DeserializeLocker)
            {
                T result = default(T);
                try
                {
                    result = JsonSerializer.Deserialize<T>(json, JsonDeserializerOptions);
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
                return result;
            }
        }

        /// <summary>
        /// Waits up to ms milliseconds, checking the cancellation token every 100 ms; a zero or
        /// negative ms returns at once.
        /// </summary>
        public void Sleep(int ms)
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Because it sleeps in 100 ms steps, Sleep(250) checks at 0, 100 and 200 ms and
                // returns after about 300 ms.
                while (sw.ElapsedMilliseconds < ms)
                {
                    if (CancellationToken.IsCancellationRequested)
                        break;
                    Thread.Sleep(100);
                }
                sw.Stop();
            }
            catch (Exception ex)
            {
                Error(ex);
            }
        }

        /// <summary>
        /// Forces a full collection and waits for finalizers; a call made while one is running is
        /// ignored.
        /// </summary>
        public void GCLaunch()
        {
            if (_GCLaunchProcess)
                return;

            try
            {
                _GCLaunchProcess = true;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                RegisterErrorToFile("GCLaunch error ", ex.Message);
            }
            finally
            {
                // Cleared in finally, so an exception during collection does not block later
                // calls.
                _GCLaunchProcess = false;
            }
        }

        #endregion
    }

}
