/*
 * Wraps an event specification in a broker command and publishes it through the MassTransit
 * publish endpoint. The constructor rejects a missing endpoint, and PublishAsync rejects a null
 * specification before anything is sent. The returned task is the endpoint's own publish task, so
 * callers see send failures only by awaiting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;

namespace Ixdalin.Intrusion.Api.Application.Services.Publishers
{
    internal class EventPublisher : IEventPublisher
    {
        private readonly IPublishEndpoint _client;

        public EventPublisher(IPublishEndpoint publishEndpoint)
        {
            _client = publishEndpoint ?? throw new ArgumentNullException(nameof(publishEndpoint));
        }

        public Task PublishAsync(
            EventSpecification eventSpecification,
            CancellationToken cancellationToken = default)
        {
            if (eventSpecification is null)
            {
                throw new ArgumentNullException(nameof(eventSpecification));
            }

            return _client.Publish(
                message: new PublishEventCommand(eventSpecification),
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Command type that carries the specification. UserContext is never assigned, so it stays
        /// null on every message published from here.
        /// </summary>
        private class PublishEventCommand : IPublishEventCommand
        {
            public PublishEventCommand(EventSpecification spec)
            {
                EventSpecification = spec ?? throw new ArgumentNullException(nameof(spec));
            }

            public EventSpecification EventSpecification { get; }

            public UserContext UserContext { get; }
        }
    }
}
