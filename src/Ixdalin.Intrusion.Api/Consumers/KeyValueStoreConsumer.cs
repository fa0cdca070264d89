/*
 * Listens for key-value update facts. When the RPS API endpoint setting changes, it pushes a
 * rebuilt RpsApiEndpoint into the options provider.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.Intrusion.Api.Application.Services.OptionsProvider;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.MessageBroker.Contracts.Facts.KeyValues;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class KeyValueStoreConsumer : IConsumer<IKeyValueUpdatedFact>
    {
        private readonly ILogger<KeyValueStoreConsumer> _logger;
        private readonly IOptionsProvider _optionsProvider;
        public KeyValueStoreConsumer(ILogger<KeyValueStoreConsumer> logger, IOptionsProvider optionsProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _optionsProvider = optionsProvider ?? throw new ArgumentNullException(nameof(optionsProvider));
        }

        public Task Consume(ConsumeContext<IKeyValueUpdatedFact> context)
        {
            IKeyValueUpdatedFact fact = context?.Message;

            if (fact is null)
            {
                return Task.CompletedTask;
            }

            // Only a fact for the RPS endpoint key, with no KeyValueContext and a non-null value,
            // is handled. Every other fact is ignored, and the method finishes synchronously in
            // both cases.
            if (fact.Key == IntrusionConstants.RpsApiEndpointConfigKey && fact.KeyValueContext is null && fact.Value != null)
            {
                HandleFact(fact);
            }

            return Task.CompletedTask;
        }

        private void HandleFact(IKeyValueUpdatedFact fact)
        {
            _logger.LogDebug("Received RPS-API endpoint configuration update");

            // The stored value is passed through Crypt before it is read as JSON into an
            // RpsApiEndpoint.
            var config = System.Text.Json.JsonSerializer.Deserialize<RpsApiEndpoint>(fact.Value.Crypt());

            // The new endpoint keeps the address unchanged but runs UserName and Password through
            // Crypt again before the options are updated.
            var newConfig = new RpsApiEndpoint(config.Address, config.UserName.Crypt(), config.Password.Crypt());

            _optionsProvider.UpdateOptions(newConfig);
        }
    }
}
