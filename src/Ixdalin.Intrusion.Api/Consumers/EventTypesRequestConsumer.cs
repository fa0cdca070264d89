/*
 * Answers broker requests for intrusion event types. It ignores null messages and domains other
 * than "IP", and replies with the response that HandleRequestAsync builds from the message.
 * FilterEventTypes narrows the provider's event types by the query's optional Name, Tag, TypeId
 * and Category.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Sdk.Integration.Models;
using Ixdalin.Intrusion.Sdk.Integration.Services.EventTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal partial class EventTypesRequestConsumer : IConsumer<IEventTypesRequest>
    {
        private readonly ILogger<EventTypesRequestConsumer> _logger;
        private readonly IEventTypeProvider _eventTypeProvider;
        private readonly IMapper _mapper;

        public EventTypesRequestConsumer(ILogger<EventTypesRequestConsumer> logger, IEventTypeProvider eventTypeProvider, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _eventTypeProvider = eventTypeProvider ?? throw new ArgumentNullException(nameof(eventTypeProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IEventTypesRequest> context)
        {
            if (context?.Message is null)
            {
                return;
            }

            IEventTypesRequest msg = context.Message;

            // Requests for other domains are logged with the correlation id and get no reply.
            if (msg.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for event types of domain '{1}'!", context.CorrelationId, msg.DomainId);
                return;
            }

            IEventTypesResponse response = await HandleRequestAsync(context.Message);
            await context.RespondAsync(response);
        }

        /// <summary>
        /// Each non-null query field adds one Where clause, so the filters combine with AND. A
        /// query with every field null returns all event types.
        /// </summary>
        private IQueryable<Ixdalin.Intrusion.Sdk.Integration.Models.EventType> FilterEventTypes(EventTypeQuery request)
        {
            // AsQueryable over the provider's collection lets the clauses compose, and nothing is
            // filtered until the result is enumerated.
            IQueryable<Ixdalin.Intrusion.Sdk.Integration.Models.EventType> eventTypes = _eventTypeProvider.GetEventTypes().AsQueryable();

            if (request.Name != null)
            {
                eventTypes = eventTypes.Where(x => x.Name.Contains(request.Name));
            }

            if (request.Tag != null)
            {
                // Tag and Category must each appear in the event type's Tags or Categories
                // collection, while TypeId must equal Id exactly.
                eventTypes = eventTypes.Where(x => x.Tags.Contains(request.Tag));
            }

            if (request.TypeId != null)
            {
                eventTypes = eventTypes.Where(x => x.Id == request.TypeId);
            }

            if (request.Category != null)
            {
                eventTypes = eventTypes.Where(x => x.Categories.Contains(request.Category));
            }

            return eventTypes;
        }
    }
}
