/*
 * Wires the intrusion services into Autofac: the repository and context, providers, command
 * services, command rules, publishers and the type providers used by the consumers. A registration
 * without SingleInstance gets Autofac's default of a new instance per resolution. A SingleInstance
 * registration is shared for the container's lifetime and keeps whatever it resolved when it was
 * created.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Ixdalin.Ace.Core.Queries;
using Ixdalin.Ace.Hosting.Configuration;
using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using Ixdalin.Intrusion.Api.Application.Services.Areas;
using Ixdalin.Intrusion.Api.Application.Services.Commands;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers;
using Ixdalin.Intrusion.Api.Application.Services.Cursor;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Application.Services.Devices;
using Ixdalin.Intrusion.Api.Application.Services.EventTypes;
using Ixdalin.Intrusion.Api.Application.Services.OptionsProvider;
using Ixdalin.Intrusion.Api.Application.Services.PanelState;
using Ixdalin.Intrusion.Api.Application.Services.PanelsEnabled;
using Ixdalin.Intrusion.Api.Application.Services.Panels;
using Ixdalin.Intrusion.Api.Application.Services.Publishers;
using Ixdalin.Intrusion.Api.Application.Services.Synchronization;
using Ixdalin.Intrusion.Api.Configuration;
using Ixdalin.Intrusion.Api.Application.Services.RpsEndpointValidator;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Infrastructure.CardholderSync;
using Ixdalin.Intrusion.Infrastructure.CardholderSync.Repositories;
using Ixdalin.Intrusion.Sdk.Integration.Services.EventTypes;
using CommandTypeProvider = Ixdalin.Intrusion.Api.Application.Services.CommandTypes.CommandTypeProvider;

namespace Ixdalin.Intrusion.Api.Infrastructure.AutofacModules
{
    [ExcludeFromCodeCoverage]
    internal class IntrusionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AceCultureProvider>().As<ICultureProvider>();
            
            // The repository is a singleton, so every consumer and service shares one
            // IntrusionRepository object.
            builder.RegisterType<IntrusionRepository>().As<IIntrusionRepository>().SingleInstance();
            // IntrusionContext is registered only as its concrete class, so it can be injected by
            // that type but not through an interface.
            builder.RegisterType<IntrusionContext>().SingleInstance();
            builder.RegisterType<ConnectionStringProvider>().As<IConnectionStringProvider>();


            // Services
            builder.RegisterType<DeviceProvider>().As<IDeviceProvider>();

            // AreaProvider backs AreasRequestConsumer, and each resolution creates a fresh
            // instance.
            builder.RegisterType<AreaProvider>().As<IAreaProvider>();
            builder.RegisterType<DeviceCommandContextService>().As<IDeviceCommandContextService>();
            builder.RegisterType<AreaCommandContextService>().As<IAreaCommandContextService>();
            builder.RegisterType<PanelCredentialService>().As<IPanelCredentialService>();
            builder.RegisterType<CommandService>().As<ICommandService>();
            builder.RegisterType<SynchronizationService>().As<ISynchronizationService>();
            // OptionsProvider and PanelStateService are singletons, so any state they hold is
            // shared by every caller.
            builder.RegisterType<OptionsProvider>().As<IOptionsProvider>().SingleInstance();
            builder.RegisterType<PanelStateService>().As<IPanelStateService>().SingleInstance();
            builder.RegisterType<RpsApiEndpointValidationService>().As<IRpsApiEndpointValidationService>();
            builder.RegisterType<PanelsEnabledService>().As<IPanelsEnabledService>();
            builder.RegisterType<Base64CursorTransform>().As<ICursorTransform>();

            // Four implementations are registered for ICommandRule. Injecting
            // IEnumerable<ICommandRule> yields all four in this order. Injecting a single
            // ICommandRule yields only the last one, PointRule.
            builder.RegisterType<PermissionRule>().As<ICommandRule>();
            builder.RegisterType<PanelRule>().As<ICommandRule>();
            builder.RegisterType<AreaRule>().As<ICommandRule>();
            builder.RegisterType<PointRule>().As<ICommandRule>();
            builder.RegisterType<ContextStateProvider>().As<IContextStateProvider>();
            builder.RegisterType<ContextClaimsProvider>().As<IContextClaimsProvider>();

            builder.RegisterType<StatePublisher>().As<IStatePublisher>();
            builder.RegisterType<EventPublisher>().As<IEventPublisher>();
            // The event type provider is created once and reused for all requests.
            builder.RegisterType<EventTypeProvider>().As<IEventTypeProvider>()
                .SingleInstance();

            // The interfaces are written in full so these bind to the Application.Services
            // contracts that AreaTypesRequestConsumer and CommandTypesRequestConsumer inject.
            // Being singletons, those consumers receive the same provider instance every time.
            builder.RegisterType<DeviceTypeProvider>().As<Application.Services.DeviceTypes.IDeviceTypeProvider>().SingleInstance();
            builder.RegisterType<CommandTypeProvider>().As<Application.Services.CommandTypes.ICommandTypeProvider>().SingleInstance();
            builder.RegisterType<AreaTypeProvider>().As<Application.Services.AreaTypes.IAreaTypeProvider>().SingleInstance();
        }
    }
}
