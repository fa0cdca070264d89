/*
 * Answers broker requests for the commands available on an intrusion device or area, including
 * whether each one can run and why. Both Consume overloads drop null messages and ignore domains
 * other than "IP" without replying. Otherwise they query the matching context service with the
 * request's id and user context. The service result's Commands are copied into broker
 * ContextualCommand payloads and sent back in a private response type. A null result from the
 * service becomes an empty list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.ContextualCommands;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class ContextualCommandsRequestConsumer : IConsumer<IContextualAreaCommandsRequest>, IConsumer<IContextualDeviceCommandsRequest>
    {
        private readonly ILogger<ContextualCommandsRequestConsumer> _logger;
        private readonly IDeviceCommandContextService _deviceCommandContextService;
        private readonly IAreaCommandContextService _areaCommandContextService;

        public ContextualCommandsRequestConsumer(ILogger<ContextualCommandsRequestConsumer> logger,
            IDeviceCommandContextService deviceCommandContextService, IAreaCommandContextService areaCommandContextService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceCommandContextService = deviceCommandContextService ?? throw new ArgumentNullException(nameof(deviceCommandContextService));
            _areaCommandContextService = areaCommandContextService ?? throw new ArgumentNullException(nameof(areaCommandContextService));
        }

        public async Task Consume(ConsumeContext<IContextualDeviceCommandsRequest> context)
        {
            // A null context or message ends the call quietly, with no response.
            if (context?.Message is null)
            {
                return;
            }

            IContextualDeviceCommandsRequest msg = context.Message;

            // Only the "IP" domain is served. Other domains are logged with the correlation id and
            // left unanswered, so that requester gets no reply from this consumer.
            if (msg.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for devices of domain '{1}'!", context.CorrelationId, msg.DomainId);
                return;
            }

            var contextualCommands = await HandleDeviceRequestAsync(msg);
            await context.RespondAsync<ContextualCommandsResponse>(new ContextualCommandsResponse(contextualCommands));
        }

        public async Task Consume(ConsumeContext<IContextualAreaCommandsRequest> context)
        {
            if (context?.Message is null)
            {
                return;
            }

            IContextualAreaCommandsRequest msg = context.Message;

            if (msg.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for devices of domain '{1}'!", context.CorrelationId, msg.DomainId);
                return;
            }

            var contextualCommands = await HandleAreaRequestAsync(msg);
            await context.RespondAsync<ContextualCommandsResponse>(new ContextualCommandsResponse(contextualCommands));
        }

        private async Task<IEnumerable<ContextualCommand>> HandleDeviceRequestAsync(IContextualDeviceCommandsRequest request)
        {
            var commandContext = await _deviceCommandContextService.QueryAsync(request.DeviceId, request.UserContext);

            // A missing command context yields an empty list, so the requester still receives a
            // response.
            if (commandContext == null)
            {
                return Array.Empty<ContextualCommand>();
            }

            // Each command's five fields are copied one for one, and ToList materialises the
            // projection before the response is built.
            return commandContext.Commands.Select(x => new ContextualCommand(
                x.CommandTypeId,
                x.CanExecute,
                x.ReasonType,
                x.ReasonText,
                x.EvaluatedOn)).ToList();
        }

        /// <summary>
        /// Follows the same path as the device handler but queries by AreaId through the area
        /// service.
        /// </summary>
        private async Task<IEnumerable<ContextualCommand>> HandleAreaRequestAsync(IContextualAreaCommandsRequest request)
        {
            var commandContext = await _areaCommandContextService.QueryAsync(request.AreaId, request.UserContext);

            if (commandContext == null)
            {
                return Array.Empty<ContextualCommand>();
            }

            return commandContext.Commands.Select(x => new ContextualCommand(
                x.CommandTypeId,
                x.CanExecute,
                x.ReasonType,
                x.ReasonText,
                x.EvaluatedOn)).ToList();
        }

        /// <summary>
        /// Private implementation of the broker response contract. The constructor copies the given
        /// sequence into a list, so the response holds a fixed snapshot.
        /// </summary>
        private class ContextualCommandsResponse : IContextualCommandsResponse
        {
            public ContextualCommandsResponse(IEnumerable<ContextualCommand> cmds)
            {
                ContextualCommands = cmds.ToList();
            }

            public IList<ContextualCommand> ContextualCommands { get; }
        }
    }
}
