/*
 * Turns one state-changed event into one update command per state entry and publishes those
 * commands together. All commands share a single Entity built from the source id and the source
 * division id. They also carry the same freshly generated correlation id, so consumers can tie the
 * messages back to one event. The publishes run concurrently, and the returned task completes once
 * all of them have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.MessageBroker.Contracts.Commands.States;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;
using Microsoft.Extensions.Logging;


namespace Ixdalin.Intrusion.Api.Application.Services.Publishers
{
    public class StatePublisher : IStatePublisher
    {
        private readonly ILogger<StatePublisher> _logger;
        private readonly IPublishEndpoint _client;

        public StatePublisher(
            ILogger<StatePublisher> logger,
            IPublishEndpoint publishEndpoint)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _client = publishEndpoint ?? throw new ArgumentNullException(nameof(publishEndpoint));
        }

        public Task PublishAsync(StateChangedEvent ev)
        {
            if (ev is null)
            {
                throw new ArgumentNullException(nameof(ev));
            }

            var entity = new Entity(ev.SourceId, ev.SourceDivisionId);

            // The id is generated once per call, not once per state: an event with three states
            // yields three messages that share one correlation id.
            var correlationId = Guid.NewGuid();

            var publishTasks = new List<Task>();

            // Each key/value pair becomes a StateValue. An event whose States collection is empty
            // publishes nothing, and the returned task completes at once.
            foreach (var stateValue in ev.States.Select(x => new StateValue(x.Key, x.Value)))
            {
                var command = new UpdateStateCommand(entity, stateValue);

                _logger.LogDebug("Publishing state: Device/Area: {0}, Type: {1}, Value: {2}",
                    command.Entity.EntityId,
                    command.StateValue.TypeId,
                    command.StateValue.Value);

                // The generic argument makes IUpdateEntityStateCommand the published message type.
                // The callback stamps the shared correlation id on each send context.
                publishTasks.Add(
                    _client.Publish<IUpdateEntityStateCommand>(
                        command,
                        context => context.CorrelationId = correlationId));
            }

            // If any single publish faults, the combined task faults as well.
            return Task.WhenAll(publishTasks);
        }

        private class UpdateStateCommand : IUpdateEntityStateCommand
        {
            public UpdateStateCommand(Entity entity, StateValue stateValue)
            {
                Entity = entity ?? throw new ArgumentNullException(nameof(entity));
                StateValue = stateValue ?? throw new ArgumentNullException(nameof(stateValue));
                UserContext = null;
            }

            public Entity Entity { get; }

            public StateValue StateValue { get; }

            public UserContext UserContext { get; }
        }

    }
}
