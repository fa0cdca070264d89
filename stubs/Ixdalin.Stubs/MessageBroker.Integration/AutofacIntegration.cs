// Stand-in for the two members of MassTransit.Autofac that the service calls (the package is not served here):
// consumers and request clients are registered in the Autofac container, and each consumer is resolved
// in a lifetime scope of its own for every message.
using System.Threading.Tasks;
using Autofac;
using GreenPipes;
using MassTransit.Context;

namespace MassTransit.AutofacIntegration
{
    /// <summary>
    /// Registers consumers and request clients in the container.
    /// </summary>
    public interface IContainerBuilderConfigurator
    {
        void AddConsumer<T>() where T : class, IConsumer;

        void AddRequestClient<T>(RequestTimeout timeout = default) where T : class;
    }

    internal class ContainerBuilderConfigurator : IContainerBuilderConfigurator
    {
        private readonly ContainerBuilder _builder;

        public ContainerBuilderConfigurator(ContainerBuilder builder)
        {
            _builder = builder ?? throw new System.ArgumentNullException(nameof(builder));
        }

        public void AddConsumer<T>() where T : class, IConsumer
        {
            _builder.RegisterType<T>();
        }

        public void AddRequestClient<T>(RequestTimeout timeout = default) where T : class
        {
            _builder.Register(ctx => ctx.Resolve<IBus>().CreateRequestClient<T>(timeout)).As<IRequestClient<T>>();
        }
    }

    public static class AutofacReceiveEndpointExtensions
    {
        /// <summary>
        /// Connects a consumer registered with <see cref="IContainerBuilderConfigurator.AddConsumer{T}"/> to the endpoint.
        /// </summary>
        public static void ConfigureConsumer<T>(this IReceiveEndpointConfigurator configurator, IComponentContext context)
            where T : class, IConsumer
        {
            configurator.Consumer(new ScopeConsumerFactory<T>(context.Resolve<ILifetimeScope>()));
        }

        private class ScopeConsumerFactory<TConsumer> : IConsumerFactory<TConsumer>
            where TConsumer : class
        {
            private readonly ILifetimeScope _scope;

            public ScopeConsumerFactory(ILifetimeScope scope)
            {
                _scope = scope;
            }

            public async Task Send<TMessage>(ConsumeContext<TMessage> context, IPipe<ConsumerConsumeContext<TConsumer, TMessage>> next)
                where TMessage : class
            {
                await using var scope = _scope.BeginLifetimeScope();
                var consumer = scope.Resolve<TConsumer>();
                await next.Send(new ConsumerConsumeContextScope<TConsumer, TMessage>(context, consumer));
            }

            public void Probe(ProbeContext context)
            {
                context.CreateConsumerFactoryScope<TConsumer>("autofac");
            }
        }
    }
}
