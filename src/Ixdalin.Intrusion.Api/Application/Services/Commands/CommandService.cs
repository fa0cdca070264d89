/*
 * Sends a command to the injected handlers in their registration order. Each handler is asked in
 * turn, and the first to return a non-null result decides the outcome, which is translated into a
 * CommandResult. A null result means the handler declines and the next one is asked. An exception
 * stops the search and becomes a 500 error. The bulk variant walks the same chain but turns each
 * per-device result into its own CommandResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Sdk.Integration.CommandHandlers;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.Commands
{
    /// <summary>
    /// Default implementation for <see cref="ICommandService"/>.
    /// </summary>
    internal class CommandService : ICommandService
    {
        private readonly ILogger<CommandService> _logger;
        private readonly IReadOnlyList<ICommandHandler> _commandHandlers;

        public CommandService(ILogger<CommandService> logger, IEnumerable<ICommandHandler> commandHandlers)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Copied once, so the injected sequence is enumerated a single time and the handler
            // order stays fixed across calls.
            _commandHandlers = commandHandlers?.ToList() ?? throw new ArgumentNullException(nameof(commandHandlers));
        }

        public async Task<CommandResult> ExecuteCommandAsync(CommandContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            foreach (var commandHandler in _commandHandlers)
            {
                try
                {
                    var handlerResult = await commandHandler.HandleCommandAsync(context.CommandTypeId, context.DeviceId);
                    // A non-null result ends the search even when it reports failure; later
                    // handlers are never consulted.
                    if (!(handlerResult is null))
                    {
                        // Not-found is checked before Success, so a result flagged not-found is
                        // reported that way whatever its Success value.
                        if (handlerResult.IsNotFound)
                        {
                            return CommandResult.NotFound(handlerResult.Message);
                        }

                        return handlerResult.Success
                                   ? CommandResult.Ok()
                                   : CommandResult.Error(handlerResult.ErrorCode, handlerResult.Message);
                    }
                }
                catch (Exception ex)
                {
                    // The exception message goes back to the caller with code 500, and the
                    // remaining handlers are not tried.
                    _logger.LogError(ex, "Command handler crashed while executing command: '{0}' for device: '{1}'",
                                    context.CommandTypeId, context.DeviceId);
                    return CommandResult.Error(500, ex.Message);
                }
            }

            // Reached when no handlers are registered or when every handler returned null.
            return CommandResult.NotFound("There is no command handler for command type " + context.CommandTypeId);
        }

        public async Task<IEnumerable<CommandResult>> ExecuteBulkCommandAsync(BulkCommandContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var results = new List<CommandResult>();

            foreach (var commandHandler in _commandHandlers)
            {
                try
                {
                    var handlerResults = await commandHandler.HandleCommandAsync(context.CommandTypeId, context.DeviceIds);
                    if (!(handlerResults is null))
                    {
                        // One CommandResult per handler result, in the handler's order; the
                        // results carry no device id, so any link to a device rests on position.
                        foreach (var handlerResult in handlerResults)
                        {
                            if (handlerResult.IsNotFound)
                            {
                                results.Add(CommandResult.NotFound(handlerResult.Message));
                            }
                            else if (handlerResult.Success)
                            {
                                results.Add(CommandResult.Ok());
                            }
                            else
                            {
                                results.Add(CommandResult.Error(handlerResult.ErrorCode, handlerResult.Message));
                            }
                        }

                        // Even an empty but non-null collection ends the search and returns an
                        // empty list.
                        return results;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Command handler crashed while executing command type: '{0}' for devices: '{1}'",
                                     context.CommandTypeId, string.Join(", ", context.DeviceIds));
                    // A crash yields a single error result however many devices were requested.
                    return new[] { CommandResult.Error(500, ex.Message) };
                }
            }

            // Also a single result, returned when no handler accepts the command type.
            return new[] { CommandResult.NotFound("There is no command handler for command type: " + context.CommandTypeId) };
        }
    }
}
