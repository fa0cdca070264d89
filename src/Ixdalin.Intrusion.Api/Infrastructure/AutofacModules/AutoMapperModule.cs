/*
 * Registers one shared AutoMapper configuration built from IntrusionProfile, and the IMapper that
 * the consumers receive.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using Autofac;
using Ixdalin.Intrusion.Api.Infrastructure.AutoMapper;

namespace Ixdalin.Intrusion.Api.Infrastructure.AutofacModules
{
    [ExcludeFromCodeCoverage]
    internal class AutoMapperModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // AutoActivate builds the configuration when the container is built. Exceptions from
            // constructing it therefore surface at startup rather than on the first message.
            builder.Register(_ => new MapperConfiguration(cfg => { cfg.AddProfile(new IntrusionProfile()); })).AsSelf()
                .AutoActivate()
                .SingleInstance();

            // The mapper is created from the single configuration and registered once, so every
            // IMapper user shares it.
            builder.Register(ctx => ctx.Resolve<MapperConfiguration>().CreateMapper())
                .As<IMapper>()
                .SingleInstance();
        }
    }
}
