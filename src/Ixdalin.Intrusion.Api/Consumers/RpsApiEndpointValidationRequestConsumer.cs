/*
 * Handles broker requests to check an RPS API endpoint. It builds an RpsApiEndpoint from the
 * request and replies with the validation service's result. Null messages get no reply.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.Intrusion.Api.Application.Services.RpsEndpointValidator;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using MassTransit;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class RpsApiEndpointValidationRequestConsumer : IConsumer<IRpsApiEndpointValidationRequest>
    {
        private readonly IRpsApiEndpointValidationService _validator;

        public RpsApiEndpointValidationRequestConsumer(IRpsApiEndpointValidationService validator)
        {
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        public async Task Consume(ConsumeContext<IRpsApiEndpointValidationRequest> context)
        {
            IRpsApiEndpointValidationRequest msg = context?.Message;
            if (msg is null)
            {
                return;
            }

            // The address is used as sent, while UserName and Password pass through Crypt first,
            // as KeyValueStoreConsumer does when it rebuilds an endpoint.
            var rpsApiEndpoint = new RpsApiEndpoint(msg.EndpointAddress, msg.UserName.Crypt(), msg.Password.Crypt());
            IRpsApiEndpointValidationResponse response = await _validator.ValidateAsync(rpsApiEndpoint);
            await context.RespondAsync(response);
        }
    }
}
