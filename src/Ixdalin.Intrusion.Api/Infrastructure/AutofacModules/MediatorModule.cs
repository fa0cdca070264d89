/*
 * Sets up MediatR on Autofac. It registers MediatR's own types, this assembly's request handlers
 * and FluentValidation validators, and a service factory. It also adds two pipeline behaviors that
 * wrap every request.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Autofac;
using Ixdalin.Intrusion.Api.Application.Behaviors;
using FluentValidation;
using MediatR;

namespace Ixdalin.Intrusion.Api.Infrastructure.AutofacModules
{
    [ExcludeFromCodeCoverage]
    internal class MediatorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(IMediator).GetTypeInfo().Assembly)
                .AsImplementedInterfaces();
            
            builder.RegisterAssemblyTypes(ThisAssembly)
                .AsClosedTypesOf(typeof(IRequestHandler<,>));

            builder.RegisterAssemblyTypes(ThisAssembly)
                .Where(t => t.IsClosedTypeOf(typeof(IValidator<>)))
                .AsImplementedInterfaces();

            builder.Register<ServiceFactory>(context =>
            {
                // The context passed into the delegate is valid only during this resolve. A
                // persistent IComponentContext is therefore resolved and captured by the returned
                // factory.
                var ctx = context.Resolve<IComponentContext>();
                // TryResolve gives null for an unregistered type, so MediatR receives null instead
                // of an exception.
                return t => ctx.TryResolve(t, out object o) ? o : null;
            });
            
            // Registration order sets behavior order: LoggingBehavior wraps ValidatorBehavior,
            // which wraps the handler.
            builder.RegisterGeneric(typeof(LoggingBehavior<,>)).As(typeof(IPipelineBehavior<,>));
            builder.RegisterGeneric(typeof(ValidatorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
        }
    }
}
