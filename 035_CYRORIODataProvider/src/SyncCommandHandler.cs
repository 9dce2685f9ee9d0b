/*
 * Turns one reflected handler method into a CommandHandlerAsync delegate. Command parameters are
 * bound to the method's arguments by name, the method is invoked by reflection and what it returns
 * is awaited. The call is wrapped in a strategy chain chosen by whether the command needs
 * asynchronous execution, by the attribute's AsyncCallStrategy, and by Active together with
 * ConcurrencyGroup. After an Active handler ends without cancellation, the schedule enforcer runs.
 */
using Microsoft.Extensions.DependencyInjection;
using CYRORIO.DataProvider.Services.AsyncCall;
using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace CYRORIO.DataProvider
{
    /// <summary>
    /// Adapter of synchronous method to <see cref="ICommandHandler"/>.
    /// </summary>
    public class SyncCommandHandler : ICommandHandler
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IScheduleEnforcer _scheduleEnforcer;
        private readonly ICommand _command;
        private readonly IPluginCommandHandler _instance;
        private readonly MethodInfo _method;
        private readonly PluginCommandAttribute _capabilityAttribute;

        private readonly LoggerWrapper _logger;

        /// <summary>
        /// Initializes instance of <see cref="SyncCommandHandler"/>.
        /// </summary>
        /// <param name="serviceProvider">Service provider.</param>
        /// <param name="command">Execution command.</param>
        /// <param name="instance">Command handler class instance.</param>
        /// <param name="method">Command handler method.</param>
        /// <param name="capabilityAttribute">Handler method capability.</param>
        /// <param name="scheduleEnforcer">Task <see cref="Schedule"/> enforcer\validator.</param>
        /// <param name="logger">The <see cref="LoggerWrapper"/> wrapper.</param>
        public SyncCommandHandler(
            IServiceProvider serviceProvider, 
            ICommand command, 
            IPluginCommandHandler instance,
            MethodInfo method, 
            PluginCommandAttribute capabilityAttribute, 
            IScheduleEnforcer scheduleEnforcer,
            LoggerWrapper logger)
        {
            _serviceProvider = serviceProvider;
            _command = command;
            _instance = instance;
            _method = method;
            _capabilityAttribute = capabilityAttribute;
            _scheduleEnforcer = scheduleEnforcer;
            _logger = logger;
        }

        /// <inheritdoc/>
        public bool IsActive => _capabilityAttribute.Affect.HasFlag(SideEffect.Active);

        /// <inheritdoc/>
        public bool IsPowerShell => _capabilityAttribute.Affect.HasFlag(SideEffect.PowerShell);

        /// <inheritdoc/>
        public Type AsyncCallStrategy => _capabilityAttribute.AsyncCallStrategy;

        /// <inheritdoc/>
        public string ConcurrencyGroup => _capabilityAttribute.ConcurrencyGroup;

        /// <summary>
        /// Creates asynchronous invocation delegate of this handler.
        /// </summary>
        /// <param name="parameters">Command (task) <see cref="Parameter"/>(s).</param>
        /// <returns>The <see cref="CommandHandlerAsync"/> delegate.</returns>
        public CommandHandlerAsync CreateInvocationDelegate(IReadOnlyCollection<Parameter> parameters)
        {
            // This first binding only validates: a missing or unconvertible parameter throws while
            // the delegate is being created, and the values are discarded.
            BindHandlerParamaters(_method, parameters, new Progress<string>(), System.Threading.CancellationToken.None);

            return CreateOperationExecutionStrategy().CreateAdapter(async (progress, ct) =>
            {
                try
                {
                    _logger.LogDebug($@"Invoking '{_method.Name}' method of '{_instance.GetType().Name}' with {parameters.Count} parameters...");
                    // Binding is repeated with the progress and token the strategy supplies, so
                    // the handler receives those instead of the placeholders.
                    var parameterValues = BindHandlerParamaters(_method, parameters, progress, ct);

                    var result = _method.Invoke(_instance, parameterValues);

                    // Invoke returns object and await on dynamic finds the awaiter at runtime, so
                    // the method must return something awaitable; exceptions thrown synchronously
                    // by the method arrive wrapped in TargetInvocationException.
                    return await (dynamic)result;
                }
                finally
                {
                    // Runs on success and failure alike; enforcement is skipped for handlers that
                    // are not Active and once the token is cancelled.
                    if (IsActive && !ct.IsCancellationRequested)
                    {
                        _scheduleEnforcer.Enforce();
                    }
                }
            });
        }

        /// <summary>
        /// Without async execution the strategy is a bare SynchronousCallStrategy; with it, the
        /// failure-registering strategy is chained with the sync one, and that chain with the async
        /// strategy. An Active handler with a non-empty ConcurrencyGroup, say "X", gets the result
        /// wrapped once more in ExclusiveAsyncCallStrategy for "X". ActivatorUtilities takes the
        /// explicit arguments and fills other constructor parameters from the provider.
        /// </summary>
        protected IAsyncOperationExecutionStrategy CreateOperationExecutionStrategy()
        {
            IAsyncOperationExecutionStrategy strategy = new SynchronousCallStrategy(_logger);

            if (_command.IsAsyncExecutionRequired)
            {
                var failureCallStrategy = ActivatorUtilities.CreateInstance<RegisterAsyncFailureResultCallStrategy>(_serviceProvider);
                strategy = ActivatorUtilities.CreateInstance<ChainAsyncCallStrategy>(_serviceProvider, failureCallStrategy, strategy);
                // A type named on the attribute wins over the registered default; it is built
                // through ActivatorUtilities and cast, so it must implement
                // IAsyncOperationExecutionStrategy.
                var asyncStrategy = AsyncCallStrategy != null
                    ? (IAsyncOperationExecutionStrategy)ActivatorUtilities.CreateInstance(_serviceProvider, AsyncCallStrategy)
                    : _serviceProvider.GetRequiredService<IAsyncOperationExecutionStrategy>();
                strategy = ActivatorUtilities.CreateInstance<ChainAsyncCallStrategy>(_serviceProvider, strategy, asyncStrategy);
            }

            if (!IsActive || string.IsNullOrEmpty(ConcurrencyGroup))
            {
                return strategy;
            }

            var exclusive = ActivatorUtilities.CreateInstance<ExclusiveAsyncCallStrategy>(_serviceProvider, strategy, ConcurrencyGroup);
            return exclusive;
        }

        /// <summary>
        /// Arguments follow the method's declaration order. Parameters typed exactly
        /// IProgress&lt;string&gt; or CancellationToken get the supplied values; any other is
        /// looked up under its IDAttribute name, or else its own name, ignoring case, so
        /// [ID("Path")] string p takes the command parameter "path". SingleOrDefault throws if two
        /// command parameters share that name. An absent one uses the parameter's default when
        /// optional, otherwise ParameterNotFoundException.
        /// </summary>
        private object[] BindHandlerParamaters(MethodInfo handler, IReadOnlyCollection<Parameter> parameters, IProgress<string> progress, CancellationToken ct)
            => handler
                .GetParameters()
                .Select(param =>
                {
                    if (param.ParameterType == typeof(IProgress<string>))
                    {
                        return progress;
                    }

                    if (param.ParameterType == typeof(CancellationToken))
                    {
                        return ct;
                    }

                    var command_parameter_lookup_name = param.GetCustomAttributes(typeof(IDAttribute), true)
                        .Cast<IDAttribute>()
                        .Select(x => x.Name)
                        .DefaultIfEmpty(param.Name)
                        .Single();

                    var command_parameter = parameters.SingleOrDefault(x => StringComparer.OrdinalIgnoreCase.Equals(x.Name, command_parameter_lookup_name));
                    if (command_parameter == null)
                    {
                        if (param.IsOptional)
                        {
                            return param.DefaultValue;
                        }

                        throw new ParameterNotFoundException($@"Missing command parameter: '{command_parameter_lookup_name}'");
                    }

                    // Convert.ChangeType turns the value into the parameter's type, for example
                    // the string "42" into 42 for an int parameter; values that cannot convert
                    // throw.
                    return Convert.ChangeType(command_parameter?.Value, param.ParameterType);
                })
                .ToArray();
    }
}
