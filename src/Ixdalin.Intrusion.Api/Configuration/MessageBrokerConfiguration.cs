/*
 * Sets up MassTransit on RabbitMQ in two phases. ConfigureContainer registers request consumers
 * and request clients with the Autofac container. ConfigureEndpoints later binds those same
 * consumers to a receive endpoint, resolving them from the component context. Each consumer must
 * be listed in both methods to receive messages. The two lists hold the same eleven consumers,
 * only in a slightly different order, which does not matter.
 */
using Autofac;
using Ixdalin.Intrusion.Api.Consumers;
using Ixdalin.MessageBroker.Contracts.RequestResponse.KeyValues;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using Ixdalin.MessageBroker.Integration;
using Ixdalin.MessageBroker.Integration.Configuration;
using MassTransit;
using MassTransit.AutofacIntegration;
using MassTransit.RabbitMqTransport;

namespace Ixdalin.Intrusion.Api.Configuration
{
    internal class MessageBrokerConfiguration : IMessageBrokerConfiguration
    {
        public void ConfigureContainer(IContainerBuilderConfigurator config)
        {
            // Register RPC consumers.
            config.AddConsumer<EventTypesRequestConsumer>();
            config.AddConsumer<DevicesRequestConsumer>();
            config.AddConsumer<DeviceTypesRequestConsumer>();
            config.AddConsumer<CommandTypesRequestConsumer>();
            config.AddConsumer<CommandExecutionRequestConsumer>();
            config.AddConsumer<AreasRequestConsumer>();
            config.AddConsumer<AreaTypesRequestConsumer>();
            config.AddConsumer<ContextualCommandsRequestConsumer>();
            config.AddConsumer<KeyValueStoreConsumer>();
            config.AddConsumer<RpsApiEndpointValidationRequestConsumer>();
            config.AddConsumer<VersionConsumer>();

            // Register RPC clients.
            config.AddRequestClient<IStatesRequest>(timeout: RequestTimeout.After(s: 10));
            config.AddRequestClient<IKeyValueRequest>(timeout: RequestTimeout.After(s: 10));
        }

        public void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config)
        {
            // Register RPC consumers.
            config.ReceiveEndpoint(ec =>
            {
                ec.ConfigureConsumer<EventTypesRequestConsumer>(context);
                ec.ConfigureConsumer<DevicesRequestConsumer>(context);
                ec.ConfigureConsumer<DeviceTypesRequestConsumer>(context);
                ec.ConfigureConsumer<CommandExecutionRequestConsumer>(context);
                ec.ConfigureConsumer<CommandTypesRequestConsumer>(context);
                ec.ConfigureConsumer<AreasRequestConsumer>(context);
                ec.ConfigureConsumer<AreaTypesRequestConsumer>(context);
                ec.ConfigureConsumer<ContextualCommandsRequestConsumer>(context);
                ec.ConfigureConsumer<KeyValueStoreConsumer>(context);
                ec.ConfigureConsumer<RpsApiEndpointValidationRequestConsumer>(context);
                ec.ConfigureConsumer<VersionConsumer>(context);
            });

            config.UseDomainMessageFilter("IP");
        }
    }
}
