/*
 * Registers configuration, options, infrastructure modules and hosted services for the intrusion
 * API host. ConfigureConfiguration and ConfigureLogging set up configuration sources and Serilog
 * sinks. ConfigureService binds option classes, prepares database options and builds RPS API
 * clients, and ConfigureContainer adds Autofac modules and the message broker. Program passes
 * these methods to the host builder, which calls them while building the host.
 */
namespace Ixdalin.Intrusion.Api
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Autofac;
    using Autofac.Extensions.DependencyInjection;
    using Ixdalin.Ace.Core.Authentication;
    using Ixdalin.Ace.Hosting.Authentication;
    using Ixdalin.Ace.Hosting.Common;
    using Ixdalin.Ace.Hosting.Configuration;
    using Ixdalin.Ace.Hosting.Constants;
    using Ixdalin.Ace.Hosting.Queries;
    using Ixdalin.Intrusion.Ace.Integration.Infrastructure.AutofacModules;
    using Ixdalin.Intrusion.Api.Application.Services.OptionsProvider;
    using Ixdalin.Intrusion.Api.Configuration;
    using Ixdalin.Intrusion.Api.Infrastructure.AutofacModules;
    using Ixdalin.Intrusion.Api.Services;
    using Ixdalin.Intrusion.Rps.Client;
    using Ixdalin.Intrusion.Rps.Integration.Configuration;
    using Ixdalin.Intrusion.Rps.Integration.Infrastructure.AutofacModules;
    using Ixdalin.Intrusion.Sdk.Integration.Configuration;
    using Ixdalin.Intrusion.Sdk.Integration.Infrastructure.AutofacModules;
    using Ixdalin.MessageBroker.Integration;
    using Ixdalin.MessageBroker.Integration.Services;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Serilog;
    using Ixdalin.MessageBroker.Integration.Configuration;
    using Ixdalin.MessageBroker.Integration.Options;

    [ExcludeFromCodeCoverage]
    internal static class Startup
    {
        public static void ConfigureService(HostBuilderContext hostContext, IServiceCollection services)
        {
            services.AddAutofac();

            services.AddOptions();

            // Each option class is registered twice. One registration is a plain singleton, bound
            // once from the section named after the type, or a default instance when that section
            // is absent. The other is IOptions through Configure, and typeof(T).Name and nameof(T)
            // give the same section name.
            services.AddSingleton(_ =>
                hostContext.Configuration.GetSection(typeof(IntrusionOptions).Name).Get<IntrusionOptions>() ??
                new IntrusionOptions());
            services.Configure<IntrusionOptions>(hostContext.Configuration.GetSection(nameof(IntrusionOptions)));

            services.AddSingleton(_ =>
                hostContext.Configuration.GetSection(typeof(RpsApiOptions).Name).Get<RpsApiOptions>() ??
                new RpsApiOptions());
            services.Configure<RpsApiOptions>(hostContext.Configuration.GetSection(nameof(RpsApiOptions)));

            services.AddSingleton(_ =>
                hostContext.Configuration.GetSection(typeof(SdkOptions).Name).Get<SdkOptions>() ??
                new SdkOptions());
            services.Configure<SdkOptions>(hostContext.Configuration.GetSection(nameof(SdkOptions)));

            // Database options are built at once rather than in a factory, so the registry
            // fallback or the connection-string transform runs during service registration.
            var dbOptions = hostContext.Configuration.GetSection(nameof(DatabaseOptions)).Get<DatabaseOptions>() ??
                          new DatabaseOptions();
            if (string.IsNullOrEmpty(dbOptions.ConnectionString))
            {
                dbOptions.LoadOptionsFromRegistry();
            }
            else
            {
                dbOptions.ConnectionString = ConnectionStringHelper.TransformAceConnectionString(dbOptions.ConnectionString, dbOptions.TrustDbCertificate, dbOptions.InitialCatalog);
                // Clearing the process variable affects later Environment reads and child
                // processes; the configuration already built keeps its own copy of the value.
                Environment.SetEnvironmentVariable($"{nameof(DatabaseOptions)}:ConnectionString", null);
            }

            services.AddSingleton(dbOptions);

            // Each resolution reads Options from IOptionsProvider again, so consumers get whatever
            // the provider returns at that moment.
            services.AddTransient(ctx =>
            {
                var optionsProvider = ctx.GetRequiredService<IOptionsProvider>();

                return optionsProvider.Options;
            });

            services.AddSingleton(_ =>
                hostContext.Configuration.GetSection(typeof(MessageBrokerSettings).Name)
                    .Get<MessageBrokerSettings>() ??
                new MessageBrokerSettings());
            services.Configure<MessageBrokerSettings>(hostContext.Configuration.GetSection(nameof(MessageBrokerSettings)));

            services.AddTransient(ctx =>
            {
                // Each resolution creates a new token provider and client, blocking the resolving
                // thread until CreateAsync completes. The token delegate calls GetTokenAsync with
                // the endpoint's user name and password whenever the client asks for a token. new
                // Uri throws if Address or AuthorityUrl is not a valid absolute URI.
                var rpsApiClientFactory = ctx.GetRequiredService<IRpsApiClientFactory>();
                var options = ctx.GetRequiredService<RpsApiEndpoint>();

                var tokenProvider = new RpsApiClientTokenProvider(new Uri(options.AuthorityUrl));
                var rpsApiClient = rpsApiClientFactory
                    .CreateAsync(new Uri(options.Address),
                        config => config.AccessTokenProvider =
                            () => tokenProvider.GetTokenAsync(options.UserName, options.Password))
                    .GetAwaiter().GetResult();

                return rpsApiClient;
            });

            // The host starts hosted services in this registration order and stops them in
            // reverse.
            services.AddHostedService<MessageBrokerService>();
            services.AddHostedService<ControlPanelBackgroundService>();
            services.AddHostedService<SynchronizationBackgroundService>();
        }

        public static void ConfigureContainer(HostBuilderContext hostContext, ContainerBuilder builder)
        {
            builder.RegisterType<ApiSecretProvider>().As<IApiSecretProvider>();
            builder.RegisterType<AceCultureProvider>().As<ICultureProvider>();

            // With Autofac, a later registration of the same service becomes the default, so the
            // modules registered here can take over the two types registered above.
            builder.RegisterModule<MediatorModule>();
            builder.RegisterModule<IntrusionModule>();
            builder.RegisterModule<AutoMapperModule>();
            builder.RegisterModule<AceIntegrationModule>();
            builder.RegisterModule<RpsIntegrationModule>();
            builder.RegisterModule<SdkIntegrationModule>();

            // The flag passed here is true only in the Development environment.
            builder.AddMessageBroker(new MessageBrokerConfiguration(), hostContext.HostingEnvironment.IsDevelopment());
        }

        public static void ConfigureConfiguration(HostBuilderContext hostContext, IConfigurationBuilder config)
        {
            // Sources added later override earlier ones for the same key: appsettings.json, then
            // the environment file, then appsettings.User.json, then environment variables.
            // Reloads do not reach the option singletons registered in ConfigureService, which are
            // bound once.
            config.AddJsonFile($"appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{hostContext.HostingEnvironment.EnvironmentName}.json", optional: true,
                    reloadOnChange: true)
                .AddJsonFile($"appsettings.User.json", optional: true, reloadOnChange: true);
            config.AddEnvironmentVariables();
        }

        public static void ConfigureLogging(HostBuilderContext hostContext, LoggerConfiguration config)
        {
            // Settings from configuration are read first, then a file sink and a console sink are
            // added. The file sink puts a date into the name after the hyphen, starts a new file
            // each day or at 100000000 bytes, and keeps at most seven files.
            config.ReadFrom
                .Configuration(hostContext.Configuration)
                .Enrich
                    .FromLogContext()
                .WriteTo
                    .File($"{PathConstants.LogPath}/{hostContext.HostingEnvironment.ApplicationName}-.log",
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Level:u3} {Message:lj}{NewLine}{Exception}",
                        fileSizeLimitBytes: 100000000,
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: 7)
                .WriteTo
                    .Console(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Level:u3} {Message:lj}{NewLine}{Exception}");
        }
    }
}
