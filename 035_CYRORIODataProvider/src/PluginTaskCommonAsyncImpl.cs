/*
 * Hosts a plugin whose services come from T: SetContext stores the host context, Load builds the
 * dependency injection container and warms its singletons in the background, Processing runs each
 * command in its own service scope, and Unload tears the container down. All of this state is
 * static, so the calls must come in the order SetContext, Load, then Processing or
 * ReportDataWritten, then Unload. ReportDataWritten passes written data to an
 * IHistoricalDataProvider when one is registered.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CYRORIO.DataProvider.Services;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Utils.Exceptions;

using Microsoft.Extensions.DependencyInjection;

using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Interfaces;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// Common base implementation class for <see cref="PluginTaskCommonAsync{T}" />.
    /// Use it only if sinchronous execution methods is not enougth.
    /// Use <see cref="PluginTask{T}" /> otherwise.
    /// </summary>
    /// <typeparam name="T"><see cref="IPluginServiceProvider" /> type.</typeparam>
    public abstract class PluginTaskCommonAsyncImpl<T> : PluginTaskCommon
        where T : IPluginServiceProvider, new()
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so every instance built on the same T
        /// shares one context, container and unload token.
        /// </summary>
        private static IPluginTaskContext _context;

        private static ServiceProvider _rootServiceProvider;
        private static IServiceCollection _services;
        private static CancellationTokenSource _unloadCancellationTokenSource;

        /// <summary>
        /// Accepts any non-null object: one that already implements IPluginTaskContext is used as
        /// is, and any other is wrapped. A second call throws until Unload clears the stored
        /// context.
        /// </summary>
        public static void SetContext(object context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (_context != null)
            {
                throw new InvalidOperationException();
            }

            _context = context as IPluginTaskContext ?? new PluginTaskContextWrapper(context);
        }

        /// <summary>
        /// Prepares plugin and perform async initialization of its context.
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken" />.</param>
        public static void Load(CancellationToken cancellationToken)
        {
            if (_context == null)
            {
                throw new InvalidOperationException("Context isn't set up");
            }

            // The new() constraint lets a throwaway instance of T be created only to add its
            // registrations.
            var taskPlugin = new T();

            // The context is registered through a factory that returns the static field, and
            // DryPluginTaskResult as its own type; the collection ConfigureServices returns is the
            // one built and warmed.
            _services = taskPlugin
                .ConfigureServices(new ServiceCollection()
                                   .AddSingleton<IPluginTaskContext>(_ => _context)
                                   .AddSingleton(typeof(DryPluginTaskResult))
                                   );

            _rootServiceProvider = _services.BuildServiceProvider();

            _unloadCancellationTokenSource = new CancellationTokenSource();
            // Logger resolves LoggerWrapper from the provider just built, so T must register it or
            // this line throws.
            Logger.LogInformation("Loading...");
            var asyncLoadSource = CancellationTokenSource.CreateLinkedTokenSource(_unloadCancellationTokenSource.Token, cancellationToken);

            var asyncLoadCancellationToken = asyncLoadSource.Token;
            var context = _context;

            // Load returns at once, and IsLoaded turns true only when this fire-and-forget warm-up
            // finishes. The continuation runs however the task ends, disposing the linked token
            // source.
            _ = Task.Run(() =>
            {
                var stopwatch = Stopwatch.StartNew();

                // Resolving each singleton descriptor forces early construction; a failing service
                // is logged as a warning and the loop goes on, with cancellation checked before
                // each one.
                foreach (var serviceDescriptor in _services.Where(x => x.Lifetime == ServiceLifetime.Singleton))
                {
                    asyncLoadCancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        var service = RootServiceProvider.GetService(serviceDescriptor.ServiceType);
                        Logger.LogDebug($@"Warm up: {service} as {serviceDescriptor.ServiceType} service.");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex, $@"{serviceDescriptor.ServiceType} service warm up failed.");
                    }
                }

                asyncLoadCancellationToken.ThrowIfCancellationRequested();
                context.SetIsLoaded(true);
                stopwatch.Stop();
                Logger.LogInformation($@"Loaded => SetIsLoaded=true; (warm-up elapsed time {stopwatch.Elapsed})");
            }, asyncLoadCancellationToken).ContinueWith(_ => asyncLoadSource.Dispose(), TaskScheduler.Default);
        }

        /// <summary>
        /// Performs graceful plugin unload.
        /// </summary>
        public static void Unload()
        {
            if (_context == null)
            {
                throw new InvalidOperationException("Context isn't set up");
            }

            // Cancelling first stops a running warm-up before its provider is disposed.
            _unloadCancellationTokenSource?.Cancel();
            _context.SetIsLoaded(false);
            Logger.LogInformation("Unloaded => SetIsLoaded=false;");

            // Disposing the root provider disposes the disposable singletons it created; clearing
            // the fields afterwards lets SetContext and Load run again.
            RootServiceProvider.Dispose();
            _rootServiceProvider = null;
            _context = null;
            _unloadCancellationTokenSource = null;
        }

        /// <summary>
        /// Throws instead of returning null before Load or after Unload.
        /// </summary>
        protected static ServiceProvider RootServiceProvider => _rootServiceProvider ?? throw new InvalidOperationException("Not initialized (check if Load is called)");

        protected static LoggerWrapper Logger => RootServiceProvider.GetRequiredService<LoggerWrapper>();

        /// <inheritdoc />
        public override PluginData PluginData => RootServiceProvider.GetRequiredService<PluginData>();

        /// <inheritdoc />
        public override async Task<PluginTaskResult> Processing(string[] args, CancellationToken ct)
        {
            try
            {
                // The scope is disposed however the method leaves, so scoped services live for
                // this one command only.
                Parameters parameters = Parameters.Parse(args);
                Logger.LogInformation($@"Got command:'{parameters?.Command?.Id}' to execute (AsyncID='{parameters?.Command?.AsyncID ?? "NULL"}')");
                using var processingScope = CreateCommandServiceScope(parameters);

                PluginTaskResult taskResult = await processingScope.ServiceProvider.GetRequiredService<IScopedCommandProcessor>().GetResultAsync(ct);
                string taskResultString = processingScope.ServiceProvider.GetRequiredService<DryPluginTaskResult>().CreatePluginTaskResultString(taskResult);

                Logger.LogInformation($@"Handler of command:'{parameters?.Command?.Id}' with AsyncID='{parameters?.Command?.AsyncID ?? "NULL"}' returned result: {taskResultString}");
                return taskResult;
            }
            catch (Exception ex)
            {
                // Any failure, from parsing to handler execution, is logged and rethrown as the
                // exception ExceptionHelper builds from it, not as the original.
                var problemException = ExceptionHelper.CreateProblemException(ex);
                Logger.LogError(problemException, $@"Command processing failed.");
                throw problemException;
            }
        }

        /// <summary>
        /// Command is assigned before IsAsyncExecutionRequired is read and TaskID overwritten,
        /// since both act on the command just set. Async mode is only switched on here. Private
        /// data goes onto this scope's IPrivateData, the scope the caller then resolves
        /// IScopedCommandProcessor from.
        /// </summary>
        private IServiceScope CreateCommandServiceScope(Parameters parameters)
        {
            var scope = RootServiceProvider.CreateScope();
            ICommand command = scope.ServiceProvider.GetRequiredService<ICommand>();

            command.Command = parameters.Command;

            if (command.IsAsyncExecutionRequired)
            {
                SetAsyncMode(true);
            }

            command.Command.TaskID = GetTaskGuid();

            scope.ServiceProvider.GetRequiredService<IPrivateData>().PrivateData = parameters.PrivateData;

            return scope;
        }

        /// <summary>
        /// Null data throws before any lookup. GetService returns null when no
        /// IHistoricalDataProvider is registered, which only logs at debug level; errors from the
        /// update are logged and rethrown with their stack trace.
        /// </summary>
        public override async Task ReportDataWritten(Guid _resultGuid, DateTime resultTime, Guid? storageGuid, string data, CancellationToken cancellationToken = default)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            try
            {
                var hdp = RootServiceProvider.GetService<IHistoricalDataProvider>();
                if(hdp != null)
                {
                    Logger.LogInformation($@"Updating historical data snapshot (StarageGUID:{storageGuid:B}; Timestamp:{resultTime:O}).");
                    hdp.UpdateSnapshot(storageGuid, resultTime, data);
                }
                else
                {
                    Logger.LogDebug($@"IHistoricalDataProvider is not supported.");
                }
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, nameof(ReportDataWritten));
                throw;
            }
        }
    }
}
