/*
 * Copies the sample ACE data from the repository's stubs folder into a temporary JSON file of its
 * own, and lets a test edit the parsed tree before the copy is first written. Resolve builds a new
 * Autofac container on each call, with DatabaseOptions pointing at that copy, so the resolved
 * classes read and write the file. Read and Write let the test inspect or change the file between
 * calls, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Autofac;
using Ixdalin.Ace.Core.Queries;
using Ixdalin.Ace.Hosting.Queries;
using Ixdalin.Intrusion.Ace.Integration.Infrastructure.AutofacModules;
using Ixdalin.Intrusion.Api.Application.Services.Panels;
using Ixdalin.Intrusion.Api.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// A copy of the sample ACE data that a test may change, and the service's classes joined to it as the
    /// service's modules join them.
    /// </summary>
    public sealed class AceData : IDisposable
    {
        /// <summary>
        /// The Guid, formatted as 32 hex digits without hyphens, gives each instance its own file,
        /// so tests that run at the same time never share data.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), $"ace-data-{Guid.NewGuid():N}.json");

        public AceData(Action<JsonNode> change = null)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(ServiceFixture.RepositoryRoot, "stubs", "ace-data.json")));
            // The callback edits the tree in place before the first write, so the file already
            // holds the test's changes when any resolved class opens it.
            change?.Invoke(data);
            Write(data);
        }

        /// <summary>
        /// Resolves <typeparamref name="T"/> with the ACE stand-in and the <paramref name="services"/> given.
        /// </summary>
        public T Resolve<T>(params object[] services)
        {
            var builder = new ContainerBuilder();
            builder.RegisterGeneric(typeof(NullLogger<>)).As(typeof(ILogger<>));
            // The connection string points the data source at this instance's temporary file.
            builder.RegisterInstance(new DatabaseOptions { ConnectionString = $"Data Source={_file}" });
            builder.RegisterInstance(new IntrusionOptions());
            builder.RegisterType<ConnectionStringProvider>().As<IConnectionStringProvider>();
            builder.RegisterModule<AceIntegrationModule>();
            builder.RegisterType<PanelCredentialService>().As<IPanelCredentialService>();
            builder.RegisterType<T>();
            // Extra services are registered after the module. In Autofac the last registration of
            // a service wins by default, so these replace the module's own implementations of the
            // same interfaces.
            foreach (var service in services)
            {
                builder.RegisterInstance(service).AsImplementedInterfaces();
            }

            return builder.Build().Resolve<T>();
        }

        /// <summary>
        /// The file is parsed again on each call, so the result shows whatever the resolved classes
        /// have written since.
        /// </summary>
        public JsonNode Read() => JsonNode.Parse(File.ReadAllText(_file));

        public void Write(JsonNode data) => File.WriteAllText(_file, data.ToJsonString());

        public void Dispose() => File.Delete(_file);
    }
}
