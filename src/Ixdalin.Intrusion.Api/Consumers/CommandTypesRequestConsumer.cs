/*
 * Serves the list of command types. A request passes the null and "IP" domain checks and is mapped
 * to a CommandTypeQuery. ICommandTypeProvider.GetCommandTypesAsync answers the query, and its
 * result is mapped back into an ICommandTypesResponse reply. Errors are not caught and fault the
 * message.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Api.Application.Services.CommandTypes;
using Ixdalin.MessageBroker.Contracts.DomainSpecific;
using Ixdalin.MessageBroker.Contracts.RequestResponse.CommandTypes;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    // http://masstransit-project.com/MassTransit/usage/message-consumers.html
    internal class CommandTypesRequestConsumer : IConsumer<ICommandTypesRequest>
    {
        readonly ILogger<CommandTypesRequestConsumer> _logger;
        readonly ICommandTypeProvider _commandTypeProvider;
        readonly IMapper _mapper;

        public CommandTypesRequestConsumer(ILogger<CommandTypesRequestConsumer> logger, ICommandTypeProvider commandTypeProvider, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _commandTypeProvider = commandTypeProvider ?? throw new ArgumentNullException(nameof(commandTypeProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<ICommandTypesRequest> context)
        {
            if (context?.Message == null)
            {
                return;
            }

            var request = context.Message;

            // Only the exact string "IP" passes. Any other value, null included, is logged and
            // gets no reply.
            if (request.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for event types of domain '{1}'!",
                    context.CorrelationId,
                    request.DomainId);

                return;
            }

            // context.Message is the same instance checked above, so it is non-null here.
            var response = await HandleRequestAsync(context.Message);

            await context.RespondAsync(response);
        }

        private async Task<ICommandTypesResponse> HandleRequestAsync(ICommandTypesRequest request)
        {
            // The Models namespace is resolved relative to the enclosing Ixdalin.Intrusion.Api
            // namespace, because this file does not import it. Both maps need profile definitions,
            // or Map throws.
            var query = _mapper.Map<ICommandTypesRequest, Models.CommandTypeQuery>(request);
            var response = await _commandTypeProvider.GetCommandTypesAsync(query);

            return _mapper.Map<Models.CommandTypeQueryResponse, ICommandTypesResponse>(response);
        }
    }
}
