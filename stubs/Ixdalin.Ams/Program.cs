// Stand-in for the AMS as a user of the intrusion service: `serve` plays the AMS peers, every other verb
// sends one request of the AMS to the service over the broker and prints the reply as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.Facts.KeyValues;
using Ixdalin.MessageBroker.Contracts.Facts.Versions;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.AreaTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Areas;
using Ixdalin.MessageBroker.Contracts.RequestResponse.CommandTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Commands;
using Ixdalin.MessageBroker.Contracts.RequestResponse.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.RequestResponse.DeviceTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Devices;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using Ixdalin.MessageBroker.Integration.Options;
using MassTransit;
using MassTransit.RabbitMqTransport;

namespace Ixdalin.Ams
{
    internal static class Program
    {
        private const string Usage = @"usage: ams <verb> [--option value ...]
  serve                                   state service, key-value store, event sink and RPS API
  event-types   [--name N] [--id I] [--tag T] [--category C] [--limit L] [--cursor C]
  device-types
  command-types [--name N] [--id I] [--tag T] [--category C] [--limit L] [--cursor C]
  area-types
  version
  devices       [--division D ...] [--id I] [--name N] [--type T] [--limit L] [--cursor C]
  areas         [--division D ...] [--id I] [--type T] [--limit L] [--cursor C]
  execute       --command C --device D [--device D ...]
  device-commands --device D [--division D ...] [--no-claim]
  area-commands   --area A [--division D ...] [--no-claim]
  states        --entity E [--type T]
  set-rps-endpoint --address A --user U --password P
  validate-rps  --address A --user U --password P
every request verb takes --domain (default IP)";

        private const string IntrusionControlClaim = "http://boschsecurity.com/claims/canissueintrusioncommands";

        private static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ams.json"))).RootElement;
            var broker = settings.GetProperty("MessageBroker").Deserialize<MessageBrokerSettings>();
            var timeout = RequestTimeout.After(s: settings.GetProperty("TimeoutSeconds").GetInt32());
            var options = ParseOptions(args.Skip(1));

            if (args[0] == "serve")
            {
                var rps = settings.GetProperty("RpsApi");
                await ServeAsync(broker, rps.GetProperty("Port").GetInt32(), rps.GetProperty("UserName").GetString(), rps.GetProperty("Password").GetString());
                return 0;
            }

            var versionFact = new TaskCompletionSource<IVersionFact>();
            var bus = CreateBus(broker, cfg =>
            {
                if (args[0] == "version")
                {
                    cfg.ReceiveEndpoint(e => e.Handler<IVersionFact>(context =>
                    {
                        versionFact.TrySetResult(context.Message);
                        return Task.CompletedTask;
                    }));
                }
            });

            await bus.StartAsync();
            try
            {
                var reply = await SendAsync(bus, args[0], options, timeout, versionFact.Task);
                if (reply == null)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }

                Console.WriteLine(JsonSerializer.Serialize(reply, reply.GetType(), new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } }));
                return 0;
            }
            catch (RequestTimeoutException)
            {
                Console.WriteLine($"No reply came within {timeout.Value.TotalSeconds} s.");
                return 1;
            }
            finally
            {
                await bus.StopAsync();
            }
        }

        private static async Task ServeAsync(MessageBrokerSettings broker, int rpsPort, string rpsUser, string rpsPassword)
        {
            var peers = new AmsPeers(Console.Out);
            var bus = CreateBus(broker, cfg => cfg.ReceiveEndpoint("ams-peers", peers.Configure));

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Cancel();

            await bus.StartAsync();
            Console.WriteLine($"AMS peers serving on {broker.Host}{broker.VirtualHost}, RPS API on http://127.0.0.1:{rpsPort}/");
            await peers.ServeRpsApiAsync(rpsPort, rpsUser, rpsPassword, stop.Token);
            await bus.StopAsync();
        }

        private static IBusControl CreateBus(MessageBrokerSettings broker, Action<IRabbitMqBusFactoryConfigurator> configure) =>
            Bus.Factory.CreateUsingRabbitMq(cfg =>
            {
                cfg.Host(broker.Host, broker.Port, broker.VirtualHost, h =>
                {
                    h.Username(broker.UserName);
                    h.Password(broker.Password);
                });
                configure(cfg);
            });

        private static async Task<object> SendAsync(IBus bus, string verb, IReadOnlyDictionary<string, List<string>> options,
            RequestTimeout timeout, Task<IVersionFact> versionFact)
        {
            string One(string name) => options.TryGetValue(name, out var values) ? values.LastOrDefault() : null;
            var domainId = One("domain") ?? "IP";
            var paging = new { Cursor = One("cursor"), Limit = One("limit") is { } limit ? int.Parse(limit) : (int?)null };
            var userContext = new UserContext
            {
                GrantedDivisions = (options.TryGetValue("division", out var divisions) ? divisions : new List<string>()).ToDictionary(x => x, x => x),
                Claims = options.ContainsKey("no-claim")
                    ? new List<Claim>()
                    : new List<Claim> { new Claim { Type = IntrusionControlClaim, Value = bool.TrueString } },
            };

            async Task<object> Request<TRequest, TResponse>(object values)
                where TRequest : class
                where TResponse : class
                => (await bus.CreateRequestClient<TRequest>(timeout).GetResponse<TResponse>(values)).Message;

            switch (verb)
            {
                case "event-types":
                    return await Request<IEventTypesRequest, IEventTypesResponse>(new
                    {
                        DomainId = domainId, UserContext = userContext, Name = One("name"), EventTypeId = One("id"),
                        Tag = One("tag"), Category = One("category"), PagingRequest = paging,
                    });
                case "device-types":
                    return await Request<IDeviceTypesRequest, IDeviceTypesResponse>(new { DomainId = domainId });
                case "command-types":
                    return await Request<ICommandTypesRequest, ICommandTypesResponse>(new
                    {
                        DomainId = domainId, UserContext = userContext, Name = One("name"), Id = One("id"),
                        Tag = One("tag"), Category = One("category"), PagingRequest = paging,
                    });
                case "area-types":
                    return await Request<IAreaTypesRequest, IAreaTypesResponse>(new { DomainId = domainId });
                case "version":
                    await bus.Publish<ISendVersionCommand>(new { });
                    if (await Task.WhenAny(versionFact, Task.Delay(timeout.Value)) != versionFact)
                    {
                        throw new RequestTimeoutException("version");
                    }

                    return await versionFact;
                case "devices":
                    return await Request<IDevicesRequest, IDevicesResponse>(new
                    {
                        DomainId = domainId, UserContext = userContext, DeviceId = One("id"), DeviceName = One("name"),
                        DeviceTypeId = One("type"), PagingRequest = paging,
                    });
                case "areas":
                    return await Request<IAreasRequest, IAreasResponse>(new
                    {
                        DomainId = domainId, UserContext = userContext, AreaId = One("id"), AreaTypeId = One("type"), PagingRequest = paging,
                    });
                case "execute" when options.TryGetValue("device", out var devices) && devices.Count > 1:
                    return await Request<IBulkCommandExecutionRequest, IBulkCommandExecutionResponse>(new
                    {
                        DomainId = domainId, CommandTypeId = One("command"), DeviceIds = devices,
                    });
                case "execute":
                    return await Request<ICommandExecutionRequest, ICommandExecutionResponse>(new
                    {
                        DomainId = domainId, CommandTypeId = One("command"), DeviceId = One("device"),
                    });
                case "device-commands":
                    return await Request<IContextualDeviceCommandsRequest, IContextualCommandsResponse>(new
                    {
                        DomainId = domainId, DeviceId = One("device"), UserContext = userContext,
                    });
                case "area-commands":
                    return await Request<IContextualAreaCommandsRequest, IContextualCommandsResponse>(new
                    {
                        DomainId = domainId, AreaId = One("area"), UserContext = userContext,
                    });
                case "states":
                    return await Request<IStatesRequest, IStatesResponse>(new
                    {
                        EntityIds = new[] { One("entity") },
                        StateTypeIds = One("type") is { } type ? new[] { type } : null,
                        UserContext = userContext,
                    });
                case "set-rps-endpoint":
                    var endpoint = JsonSerializer.Serialize(new { Address = One("address"), UserName = One("user").Crypt(), Password = One("password").Crypt() });
                    await bus.Publish<IKeyValueUpdatedFact>(new { Key = "RPS-API-Endpoint", Value = endpoint.Crypt() });
                    return new { Published = "RPS-API-Endpoint", Address = One("address") };
                case "validate-rps":
                    return await Request<IRpsApiEndpointValidationRequest, IRpsApiEndpointValidationResponse>(new
                    {
                        EndpointAddress = One("address"), UserName = One("user").Crypt(), Password = One("password").Crypt(),
                    });
                default:
                    return null;
            }
        }

        /// <summary>
        /// --name value pairs; a name may repeat, and one without a value is a flag.
        /// </summary>
        private static Dictionary<string, List<string>> ParseOptions(IEnumerable<string> args)
        {
            var options = new Dictionary<string, List<string>>();
            string name = null;
            foreach (var arg in args)
            {
                if (arg.StartsWith("--"))
                {
                    name = arg.Substring(2);
                    options.TryAdd(name, new List<string>());
                }
                else if (name != null)
                {
                    options[name].Add(arg);
                }
            }

            return options;
        }
    }
}
