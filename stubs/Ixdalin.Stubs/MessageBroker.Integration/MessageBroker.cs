// Stand-in for the AMS message broker integration (Ixdalin.MessageBroker.Integration): registers the
// consumers and request clients that a service's configuration asks for and a MassTransit RabbitMQ bus
// built from MessageBrokerSettings, and starts and stops that bus with the host.
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using GreenPipes;
using Ixdalin.MessageBroker.Contracts.DomainSpecific;
using Ixdalin.MessageBroker.Integration.Configuration;
using Ixdalin.MessageBroker.Integration.Options;
using MassTransit;
using MassTransit.AutofacIntegration;
using MassTransit.RabbitMqTransport;
using Microsoft.Extensions.Hosting;

namespace Ixdalin.MessageBroker.Integration.Options
{
    /// <summary>
    /// Where the RabbitMQ broker is.
    /// </summary>
    public class MessageBrokerSettings
    {
        public string Host { get; set; } = "127.0.0.1";

        public ushort Port { get; set; } = 5672;

        public string VirtualHost { get; set; } = "/";

        public string UserName { get; set; } = "guest";

        public string Password { get; set; } = "guest";
    }
}

namespace Ixdalin.MessageBroker.Integration.Configuration
{
    /// <summary>
    /// What a service registers on the message broker.
    /// </summary>
    public interface IMessageBrokerConfiguration
    {
        void ConfigureContainer(IContainerBuilderConfigurator config);

        void ConfigureEndpoints(IComponentContext context, IRabbitMqBusFactoryConfigurator config);
    }
}

namespace Ixdalin.MessageBroker.Integration.Services
{
    /// <summary>
    /// Starts the bus with the host and stops it at shutdown.
    /// </summary>
    public class MessageBrokerService : IHostedService
    {
        private readonly IBusControl _bus;

        public MessageBrokerService(IBusControl bus)
        {
            _bus = bus ?? throw new ArgumentNullException(nameof(bus));
        }

        public Task StartAsync(CancellationToken cancellationToken) => _bus.StartAsync(cancellationToken);

        public Task StopAsync(CancellationToken cancellationToken) => _bus.StopAsync(cancellationToken);
    }
}

namespace Ixdalin.MessageBroker.Integration
{
    public static class MessageBrokerExtensions
    {
        /// <summary>
        /// Registers the consumers and request clients of <paramref name="configuration"/> and the bus.
        /// </summary>
        public static void AddMessageBroker(this ContainerBuilder builder, IMessageBrokerConfiguration configuration, bool isDevelopment)
        {
            configuration.ConfigureContainer(new ContainerBuilderConfigurator(builder));

            builder.Register(ctx =>
                {
                    var settings = ctx.Resolve<MessageBrokerSettings>();
                    var scope = ctx.Resolve<ILifetimeScope>();

                    return Bus.Factory.CreateUsingRabbitMq(cfg =>
                    {
                        cfg.Host(settings.Host, settings.Port, settings.VirtualHost, h =>
                        {
                            h.Username(settings.UserName);
                            h.Password(settings.Password);
                        });

                        configuration.ConfigureEndpoints(scope, cfg);
                    });
                })
                .As<IBusControl>().As<IBus>().As<IPublishEndpoint>().As<ISendEndpointProvider>()
                .SingleInstance();
        }

        /// <summary>
        /// Drops consumed domain-specific requests of domains other than <paramref name="domainId"/>.
        /// </summary>
        public static void UseDomainMessageFilter(this IConsumePipeConfigurator configurator, string domainId)
        {
            configurator.UseFilter(new DomainMessageFilter(domainId));
        }

        private class DomainMessageFilter : IFilter<ConsumeContext>
        {
            private readonly string _domainId;

            public DomainMessageFilter(string domainId)
            {
                _domainId = domainId;
            }

            public Task Send(ConsumeContext context, IPipe<ConsumeContext> next)
            {
                if (context.TryGetMessage<IDomainSpecificRequest>(out var request) && request.Message.DomainId != _domainId)
                {
                    return context.NotifyConsumed(request, TimeSpan.Zero, nameof(DomainMessageFilter));
                }

                return next.Send(context);
            }

            public void Probe(ProbeContext context)
            {
                context.CreateFilterScope("domainMessageFilter");
            }
        }
    }
}
