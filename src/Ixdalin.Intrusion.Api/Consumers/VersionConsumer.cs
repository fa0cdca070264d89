/*
 * Responds to a send-version command by publishing a version fact that describes this service. The
 * fact carries fixed id, name and description strings and sets IsApi to false. Its version numbers
 * are read from the running assembly.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class VersionConsumer : IConsumer<ISendVersionCommand>
    {
        private readonly ILogger<VersionConsumer> _logger;

        public VersionConsumer(ILogger<VersionConsumer> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task Consume(ConsumeContext<ISendVersionCommand> context)
        {
            if (context?.Message is null)
            {
                return;
            }
            _logger.LogDebug("Received version request");

            // The fact is published rather than sent as a response, so it goes to every subscriber
            // of IVersionFact and not only to the sender.
            await context
                .Publish<IVersionFact>(HandleMessage(context.Message));
        }

        private IVersionFact HandleMessage(ISendVersionCommand c)
        {
            // GetExecutingAssembly returns the assembly holding this consumer, so the versions
            // describe this service's build.
            Assembly asm = Assembly.GetExecutingAssembly();
            string assemblyVersion = asm.GetName().Version.ToString();
            // Version comes from the assembly name, while ProductVersion comes from the file
            // version resource read at the assembly's location.
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(asm.Location);

            return new VersionFact {
                Id = "AccessManagementSystemIntrusion",
                Name = "Access Management System Intrusion Service",
                Description = "Provides services related to Intrusion Integration for Access Management System.",
                IsApi = false,
                Version = assemblyVersion,
                ProductVersion = fileInfo.ProductVersion,
            };
        }

        /// <summary>
        /// Plain implementation of the fact contract with settable properties, filled in by
        /// HandleMessage.
        /// </summary>
        private class VersionFact : IVersionFact
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public bool IsApi { get; set; }

            public string Version { get; set; }

            public string ProductVersion { get; set; }
        }
    }
}
