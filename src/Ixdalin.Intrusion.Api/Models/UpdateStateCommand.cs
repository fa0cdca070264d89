/*
 * Wraps one entity and its new state value as a state-update command, rejecting null for either
 * and never carrying a user context.
 */
using System;
using Ixdalin.MessageBroker.Contracts.Commands.States;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Used for updating the state of an <see cref="Entity"/>.
    /// </summary>
    internal class UpdateStateCommand : IUpdateEntityStateCommand
    {
        public UpdateStateCommand(Entity entity, StateValue stateValue)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
            StateValue = stateValue ?? throw new ArgumentNullException(nameof(stateValue));
            // The property is get-only, so it stays null for the life of the object.
            UserContext = null;
        }

        /// <inheritdoc />
        public Entity Entity { get; }

        /// <inheritdoc />
        public StateValue StateValue { get; }

        /// <inheritdoc />
        public UserContext UserContext { get; }
    }
}
