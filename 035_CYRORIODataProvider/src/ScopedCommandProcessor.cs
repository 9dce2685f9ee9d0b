/*
 * Finds, for one command, the single handler method across the IPluginCommandHandler services in
 * the current scope, checks access, and hands the handler to the result builder. Scheduled
 * commands match a method whose attribute has IsSheduled set; others match by attribute ID. The
 * match is wrapped in a SyncCommandHandler, while zero or several matches become
 * CommandIDNotRegisteredException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using CYRORIO.DataProvider.Services.Context;
using CYRORIO.Plugin.Base.Models;
using CYRORIO.Plugin.Base.Wrappers;
using CYRORIO.Plugin.Commands;

namespace CYRORIO.DataProvider
{
    public class ScopedCommandProcessor : IScopedCommandProcessor
    {
        private readonly ICommand _command;
        private readonly IAccessCheck _security;
        private readonly IPluginTaskResultBuilder _resultBuilder;
        private readonly IServiceProvider _serviceProvider;
        private readonly IScheduleEnforcer _scheduleEnforcer;

        private readonly LoggerWrapper _logger;

        /// <summary>
        /// Inizializes instance of <see cref="ScopedCommandProcessor"/>.
        /// </summary>
        /// <param name="command">Execution command.</param>
        /// <param name="serviceProvider">Current IoC scoped provider.</param>
        public ScopedCommandProcessor(
                                        ICommand command,
                                        IAccessCheck security,
                                        IPluginTaskResultBuilder resultBuilder,
                                        IServiceProvider serviceProvider,
                                        IScheduleEnforcer scheduleEnforcer,
                                        LoggerWrapper logger)
        {
            _command = command;
            _security = security;
            _resultBuilder = resultBuilder;
            _serviceProvider = serviceProvider;
            _scheduleEnforcer = scheduleEnforcer;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<PluginTaskResult> GetResultAsync(CancellationToken cancellationToken)
        {
            // The handler is found first so the access check can inspect it, and the check runs
            // before the result builder receives it.
            ICommandHandler commandHandler = CreateCommandHandler();

            _security.CheckAccess(_command, commandHandler);

            return await _resultBuilder.BuildPluginTaskResult(commandHandler, cancellationToken);
        }

        private ICommandHandler CreateCommandHandler()
        {
            // Scheduled commands ignore the ID; otherwise IDs compare ordinally and
            // case-insensitively, so a command ID "getData" matches an attribute ID "GETDATA".
            Func<PluginCommandAttribute, bool> handlerSearchCondition = _command.IsSchedule
                ? attribute => attribute.IsSheduled
                : attribute => StringComparer.OrdinalIgnoreCase.Equals(attribute.ID, _command.ID);

            try
            {
                // GetMethods lists public methods only, and attributes are read with inherit set
                // to true. Each matching attribute yields one tuple, so Single throws
                // InvalidOperationException when nothing matches and when two methods, services or
                // attributes match.
                var (instance, method, attribute) = _serviceProvider.GetServices<IPluginCommandHandler>()
                        .SelectMany(service => service.GetType().GetMethods().SelectMany(method => method.GetCustomAttributes(typeof(PluginCommandAttribute), true)
                                                                .OfType<PluginCommandAttribute>()
                                                                .Where(handlerSearchCondition)
                                                                .Select(attribute => (service, method, attribute))))
                        .Single();

                return new SyncCommandHandler(_serviceProvider, _command, instance, method, attribute, _scheduleEnforcer, _logger);

            }
            catch (InvalidOperationException ex)
            {
                // Any InvalidOperationException raised inside the try, not only from Single, is
                // reported as a missing handler.
                throw new Plugin.Commands.CommandIDNotRegisteredException($"Handler for command:{_command.Command.Id} not found", ex);
            }
        }

    }
}
