/*
 * Starts the built service as a separate dotnet process on a fresh RabbitMQ virtual host. It gives
 * the service its own copy of the sample data file and a MassTransit bus on which the test-side
 * peers answer requests and serve an HTTP API. InitializeAsync must finish before any request: it
 * creates the host, copies the data, starts the bus and the API, optionally publishes the
 * endpoint, launches the process and polls until the process answers. DisposeAsync tears these
 * down: process, then bus, API, host and file. Tests talk to the service through RequestAsync,
 * StateAsync and SetRpsEndpointAsync, edit its data with ChangeData, and read its output from Log
 * and PeersOutput.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.Ams;
using Ixdalin.MessageBroker.Contracts.Facts.KeyValues;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.DeviceTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using MassTransit;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// Runs the built service as users run it, on a RabbitMQ virtual host of its own, with a copy of the sample
    /// ACE data file and the AMS peers of the AMS stand-in answering beside it.
    /// </summary>
    public sealed class ServiceFixture : IAsyncLifetime
    {
        /// <summary>
        /// The claim type every User carries, with the value true.
        /// </summary>
        public const string IntrusionControlClaim = "http://boschsecurity.com/claims/canissueintrusioncommands";

        /// <summary>
        /// The credentials the peers' HTTP API accepts. Validation and SetRpsEndpointAsync send
        /// them encrypted.
        /// </summary>
        public const string RpsUser = "rps-admin";
        public const string RpsPassword = "rps-password";

        /// <summary>
        /// A new host name per fixture keeps the queues of the shared and private fixtures apart.
        /// DisposeAsync deletes the host.
        /// </summary>
        private readonly string _virtualHost = "intrusion-tests-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Cancelled in DisposeAsync to end the HTTP API task started in InitializeAsync.
        /// </summary>
        private readonly CancellationTokenSource _stopRpsApi = new CancellationTokenSource();
        private Process _service;

        /// <summary>
        /// Whether the key-value store holds the RPS-API endpoint before the service starts.
        /// </summary>
        public bool RpsEndpointConfigured { get; init; }

        /// <summary>
        /// The address of the AMS stand-in's RPS API.
        /// </summary>
        public string RpsAddress { get; } = $"http://127.0.0.1:{FreePort()}/";

        /// <summary>
        /// Found once per test run, by walking up from the build output.
        /// </summary>
        public static string RepositoryRoot { get; } = FindRepositoryRoot();

        /// <summary>
        /// A unique file in the temp directory, so that several fixtures never share data.
        /// </summary>
        public string DataFile { get; } = Path.Combine(Path.GetTempPath(), $"ace-data-{Guid.NewGuid():N}.json");

        /// <summary>
        /// Lines from the service's stdout and stderr. A null arrives when either stream closes,
        /// which is why the tests check for null.
        /// </summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The peers receive a synchronized wrapper around this writer, because they may write from
        /// several threads.
        /// </summary>
        public StringWriter PeersOutput { get; } = new StringWriter();

        /// <summary>
        /// Completed by the first version fact received. TrySetResult ignores any later ones.
        /// </summary>
        public TaskCompletionSource<IVersionFact> VersionFact { get; } = new TaskCompletionSource<IVersionFact>();

        public IBusControl Bus { get; private set; }

        public async Task InitializeAsync()
        {
            // The guest user needs full configure, write and read rights on the new host before
            // the bus can connect.
            Rabbitmqctl("add_vhost", _virtualHost);
            Rabbitmqctl("set_permissions", "-p", _virtualHost, "guest", ".*", ".*", ".*");
            File.Copy(Path.Combine(RepositoryRoot, "stubs", "ace-data.json"), DataFile);

            var peers = new AmsPeers(TextWriter.Synchronized(PeersOutput));
            Bus = MassTransit.Bus.Factory.CreateUsingRabbitMq(cfg =>
            {
                cfg.Host("127.0.0.1", _virtualHost, h =>
                {
                    h.Username("guest");
                    h.Password("guest");
                });
                // The peers answer on a named endpoint of their own.
                cfg.ReceiveEndpoint("ams-peers", peers.Configure);
                // A temporary endpoint with no name, which catches version facts.
                cfg.ReceiveEndpoint(e => e.Handler<IVersionFact>(context =>
                {
                    VersionFact.TrySetResult(context.Message);
                    return Task.CompletedTask;
                }));
            });
            await Bus.StartAsync();
            // Not awaited, so the API keeps serving until _stopRpsApi is cancelled.
            _ = peers.ServeRpsApiAsync(new Uri(RpsAddress).Port, RpsUser, RpsPassword, _stopRpsApi.Token);
            if (RpsEndpointConfigured)
            {
                // Waits until the peers have recorded the key-value, so the service finds the
                // endpoint when it starts.
                await SetRpsEndpointAsync(RpsAddress, RpsPassword);
                await EventuallyAsync(() => Task.FromResult(PeersOutput.ToString().Contains("key-value RPS-API-Endpoint set")));
            }

            // The build configuration, two levels up from the output path. For example,
            // ".../bin/Debug/net10.0/" trims to ".../bin/Debug/net10.0", then ".../bin/Debug",
            // giving "Debug".
            var configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)));
            var serviceDirectory = Path.Combine(RepositoryRoot, "src", "Ixdalin.Intrusion.Api", "bin", configuration, "net10.0");
            // Double underscores in variable names set nested configuration keys. They point the
            // service at this host and data file and cut both sync delays to one second.
            var start = new ProcessStartInfo("dotnet", "Ixdalin.Intrusion.Api.dll")
            {
                WorkingDirectory = serviceDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment =
                {
                    ["MessageBrokerSettings__VirtualHost"] = _virtualHost,
                    ["DatabaseOptions__ConnectionString"] = $"Data Source={DataFile}",
                    ["SdkOptions__SyncDelayInSeconds"] = "1",
                    ["RpsApiOptions__PanelSyncDelay"] = "1",
                },
            };
            _service = Process.Start(start);
            // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine start
            // reading, so no line is lost.
            _service.OutputDataReceived += (_, e) => Log.Enqueue(e.Data);
            _service.ErrorDataReceived += (_, e) => Log.Enqueue(e.Data);
            _service.BeginOutputReadLine();
            _service.BeginErrorReadLine();

            // The service is up once it answers.
            for (var attempt = 0; ; attempt++)
            {
                // Each attempt waits two seconds for a device types answer. Attempts 0 to 29
                // swallow the timeout while the process is alive. At attempt 30, or once the
                // process has exited, the timeout propagates and fails the fixture.
                try
                {
                    await RequestAsync<IDeviceTypesRequest, IDeviceTypesResponse>(new { DomainId = "IP" }, seconds: 2);
                    return;
                }
                catch (RequestTimeoutException) when (attempt < 30 && !_service.HasExited)
                {
                }
            }
        }

        public async Task DisposeAsync()
        {
            // Stopped as a service manager stops it.
            Process.Start("kill", $"-TERM {_service.Id}").WaitForExit();
            // The kill command sends SIGTERM so the service runs its own shutdown and logs it. The
            // process is awaited before the bus and host go, so it keeps its broker while
            // stopping.
            await _service.WaitForExitAsync();
            await Bus.StopAsync();
            _stopRpsApi.Cancel();
            Rabbitmqctl("delete_vhost", _virtualHost);
            File.Delete(DataFile);
        }

        public async Task<TResponse> RequestAsync<TRequest, TResponse>(object values, int seconds = 10)
            where TRequest : class
            where TResponse : class
        {
            // The timeout is in seconds, 10 unless the caller passes another value.
            var client = Bus.CreateRequestClient<TRequest>(RequestTimeout.After(s: seconds));
            return (await client.GetResponse<TResponse>(values)).Message;
        }

        /// <summary>
        /// Sets the RPS-API endpoint in the key-value store as the AMS does: user and password encrypted, then the whole.
        /// </summary>
        public Task SetRpsEndpointAsync(string address, string password)
        {
            var value = JsonSerializer.Serialize(new { Address = address, UserName = RpsUser.Crypt(), Password = password.Crypt() }).Crypt();
            // Published as a fact that anyone may consume, not sent as a request, so there is no
            // reply to wait for.
            return Bus.Publish<IKeyValueUpdatedFact>(new { Key = "RPS-API-Endpoint", Value = value });
        }

        /// <summary>
        /// Changes the ACE data file at once, as the ACE database changes.
        /// </summary>
        public void ChangeData(Action<JsonNode> change)
        {
            // Writes to a side file and then moves it over the original, replacing it, so the
            // service never reads a half-written file.
            var data = JsonNode.Parse(File.ReadAllText(DataFile));
            change(data);
            File.WriteAllText(DataFile + ".new", data.ToJsonString());
            File.Move(DataFile + ".new", DataFile, true);
        }

        /// <summary>
        /// The value of a state of an entity, as the AMS state service holds it, with the entity's division.
        /// </summary>
        public async Task<(string Value, string DivisionId)> StateAsync(string entityId, string stateTypeId)
        {
            var response = await RequestAsync<IStatesRequest, IStatesResponse>(new { EntityIds = new[] { entityId }, StateTypeIds = new[] { stateTypeId } });
            // One entity and one state type ask for at most one state. With none, both parts of
            // the tuple are null, and with more, SingleOrDefault throws.
            var state = response.States.SingleOrDefault();
            return (state?.StateValue.Value, state?.Entity.DivisionId);
        }

        /// <summary>
        /// Waits until <paramref name="condition"/> holds, for 20 seconds at most.
        /// </summary>
        public static async Task EventuallyAsync(Func<Task<bool>> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            // The condition is checked before the clock, so a condition that already holds returns
            // at once. With 200 ms between checks, about 100 checks fit in 20 seconds.
            while (!await condition())
            {
                Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(20), "The condition did not come to hold in time.");
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// A user of the <paramref name="divisions"/>, with the intrusion-control claim.
        /// </summary>
        public static UserContext User(params string[] divisions) => new UserContext
        {
            GrantedDivisions = divisions.ToDictionary(x => x, x => x),
            Claims = { new Claim { Type = IntrusionControlClaim, Value = bool.TrueString } },
        };

        /// <summary>
        /// Runs rabbitmqctl against the node rabbit@localhost. A nonzero exit fails the caller with
        /// the tool's error output.
        /// </summary>
        private static void Rabbitmqctl(params string[] args)
        {
            var start = new ProcessStartInfo("rabbitmqctl") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { "-n", "rabbit@localhost" }.Concat(args))
            {
                start.ArgumentList.Add(arg);
            }

            using var process = Process.Start(start);
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, process.StandardError.ReadToEnd());
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped right
            // away so the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepositoryRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs until a directory holds the solution file. There is no stop at the file
            // system root, whose Parent is null, so a missing solution file ends in a
            // NullReferenceException.
            while (!File.Exists(Path.Combine(directory.FullName, "Ixdalin.Intrusion.slnx")))
            {
                directory = directory.Parent;
            }

            return directory.FullName;
        }
    }

    /// <summary>
    /// Every class in the "service" collection shares one fixture, and xUnit runs the classes of a
    /// collection one after another.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
