/*
 * Executes commands on request. One class consumes both single-device and bulk messages, and each
 * is filtered by null message and by domain "IP". Each is then routed to an overload of
 * HandleRequest, which builds a command context, calls ICommandService, logs the results at debug
 * level and returns them as the reply. Neither path catches exceptions, so a failing service call
 * faults the message instead of producing a reply.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.Commands;
using Ixdalin.Intrusion.Api.Models;
using MassTransit;
using Microsoft.Extensions.Logging;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Commands;

namespace Ixdalin.Intrusion.Api.Consumers
{
    // http://masstransit-project.com/MassTransit/usage/message-consumers.html
    internal class CommandExecutionRequestConsumer : IConsumer<ICommandExecutionRequest>, IConsumer<IBulkCommandExecutionRequest>
    {
        readonly ILogger<CommandExecutionRequestConsumer> _logger;
        readonly ICommandService _commandService;

        public CommandExecutionRequestConsumer(ILogger<CommandExecutionRequestConsumer> logger, ICommandService commandService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));
        }

        public async Task Consume(ConsumeContext<ICommandExecutionRequest> context)
        {
            // A non-null request implies a non-null context, so the later context.CorrelationId
            // access cannot hit a null context.
            var request = context?.Message;
            
            if (request == null)
            {
                return;
            }

            if (request.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for command types of domain '{1}'!",
                    context.CorrelationId,
                    request.DomainId);

                return;
            }

            var response = await HandleRequest(request);
            
            // The explicit type argument sends the reply under the ICommandExecutionResponse
            // contract.
            await context.RespondAsync<ICommandExecutionResponse>(response);
        }

        public async Task Consume(ConsumeContext<IBulkCommandExecutionRequest> context)
        {
            var request = context?.Message;
            
            if (request == null)
            {
                return;
            }

            if (request.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for command types of domain '{1}'!",
                    context.CorrelationId,
                    request.DomainId);

                return;
            }

            var response = await HandleRequest(request);
            
            // Here the reply's message type is inferred from the static type of response,
            // BulkCommandResult.
            await context.RespondAsync(response);
        }

        /// <summary>
        /// The compile-time type of the request picks this overload for single requests and the one
        /// below for bulk requests. The returned CommandResult carries the Success, ErrorCode and
        /// ErrorMessage values that are logged.
        /// </summary>
        private async Task<CommandResult> HandleRequest(ICommandExecutionRequest request)
        {
            _logger.LogInformation("Command execution request retrieved with command type: {0} for device: {1}",
                request.CommandTypeId, request.DeviceId);
            
            var commandContext = new CommandContext(request.CommandTypeId, request.DeviceId);
            var result = await _commandService.ExecuteCommandAsync(commandContext);
            
            _logger.LogDebug("Result command execution request: Success: {0}, ErrorCode: {1}, Error Message: {2}", result.Success, result.ErrorCode, result.ErrorMessage);

            return result;
        }

        private async Task<BulkCommandResult> HandleRequest(IBulkCommandExecutionRequest request)
        {
            // string.Join renders device ids "a" and "b" as "a, b". A null DeviceIds throws
            // ArgumentNullException here, before any command runs.
            _logger.LogInformation("Command execution request retrieved with command type: {0} for devices: {1}",
                request.CommandTypeId, string.Join(", ", request.DeviceIds));

            
            var commandContext = new BulkCommandContext(request.CommandTypeId, request.DeviceIds);
            // The whole device set goes to the service in one call rather than one call per
            // device.
            var results = await _commandService.ExecuteBulkCommandAsync(commandContext);

            // Each result is logged on its own line. The same collection is then wrapped unchanged
            // in the BulkCommandResult reply.
            foreach (var result in results)
            {
                _logger.LogDebug(
                    "Result command execution request: Success: {0}, ErrorCode: {1}, Error Message: {2}", result.Success,
                    result.ErrorCode, result.ErrorMessage);
            }
            
            return new BulkCommandResult(results);
        }
    }
}
