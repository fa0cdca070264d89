// Stand-in for the AMS peers of the intrusion service: the state service (stores IUpdateEntityStateCommand,
// answers IStatesRequest), the key-value store (answers IKeyValueRequest, keeps what IKeyValueUpdatedFact sets),
// the event sink (prints IPublishEventCommand) and the RPS API (token and scheduled tasks over HTTP).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Ixdalin.MessageBroker.Contracts.Commands.Events;
using Ixdalin.MessageBroker.Contracts.Commands.States;
using Ixdalin.MessageBroker.Contracts.Facts.KeyValues;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.KeyValues;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using MassTransit;

namespace Ixdalin.Ams
{
    public class AmsPeers
    {
        private readonly ConcurrentDictionary<(string EntityId, string TypeId), StateEntityValue> _states =
            new ConcurrentDictionary<(string, string), StateEntityValue>();

        private readonly ConcurrentDictionary<string, string> _keyValues = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, bool> _tokens = new ConcurrentDictionary<string, bool>();
        private readonly TextWriter _output;

        public AmsPeers(TextWriter output)
        {
            _output = output ?? throw new ArgumentNullException(nameof(output));
        }

        /// <summary>
        /// Connects the state service, the key-value store and the event sink to a receive endpoint.
        /// </summary>
        public void Configure(IReceiveEndpointConfigurator endpoint)
        {
            endpoint.Handler<IUpdateEntityStateCommand>(context =>
            {
                var command = context.Message;
                _states[(command.Entity.EntityId, command.StateValue.TypeId)] = new StateEntityValue(command.Entity, command.StateValue);
                _output.WriteLine($"state  {command.Entity.EntityId} (division {command.Entity.DivisionId}): {command.StateValue.TypeId} = {command.StateValue.Value}");
                return Task.CompletedTask;
            });

            endpoint.Handler<IStatesRequest>(context =>
            {
                var request = context.Message;
                var states = _states.Values
                    .Where(x => request.EntityIds == null || request.EntityIds.Contains(x.Entity.EntityId))
                    .Where(x => request.StateTypeIds == null || request.StateTypeIds.Contains(x.StateValue.TypeId))
                    .ToList();
                return context.RespondAsync<IStatesResponse>(new { States = states });
            });

            endpoint.Handler<IKeyValueRequest>(context =>
                context.RespondAsync<IKeyValueResponse>(new { Value = _keyValues.TryGetValue(context.Message.Key, out var value) ? value : null }));

            endpoint.Handler<IKeyValueUpdatedFact>(context =>
            {
                if (context.Message.KeyValueContext == null)
                {
                    _keyValues[context.Message.Key] = context.Message.Value;
                    _output.WriteLine($"key-value {context.Message.Key} set");
                }

                return Task.CompletedTask;
            });

            endpoint.Handler<IPublishEventCommand>(context =>
            {
                var spec = context.Message.EventSpecification;
                _output.WriteLine($"event  {spec.EventTypeId} from {spec.SourceId} (division {spec.SourceDivisionId}) at {spec.OccurredOn:O}");
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Serves the RPS API on http://127.0.0.1:{port}/ until <paramref name="cancellationToken"/> is cancelled:
        /// POST connect/token with the user and password gives a token, GET api/tasks with that token the tasks.
        /// </summary>
        public async Task ServeRpsApiAsync(int port, string userName, string password, CancellationToken cancellationToken)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            using var registration = cancellationToken.Register(listener.Stop);

            while (!cancellationToken.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                await AnswerRpsApiAsync(context, userName, password);
            }
        }

        private async Task AnswerRpsApiAsync(HttpListenerContext context, string userName, string password)
        {
            var request = context.Request;
            object body = null;
            var status = HttpStatusCode.NotFound;

            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/connect/token")
            {
                using var reader = new StreamReader(request.InputStream);
                var form = HttpUtility.ParseQueryString(await reader.ReadToEndAsync());
                status = HttpStatusCode.Unauthorized;
                if (form["username"] == userName && form["password"] == password)
                {
                    var token = Guid.NewGuid().ToString("N");
                    _tokens[token] = true;
                    (status, body) = (HttpStatusCode.OK, new Dictionary<string, string> { ["access_token"] = token, ["token_type"] = "Bearer" });
                }
            }
            else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/api/tasks")
            {
                var token = request.Headers["Authorization"]?.Replace("Bearer ", string.Empty);
                (status, body) = token != null && _tokens.ContainsKey(token)
                    ? (HttpStatusCode.OK, new { tasks = Array.Empty<object>() })
                    : (HttpStatusCode.Unauthorized, null);
            }

            _output.WriteLine($"rps-api {request.HttpMethod} {request.Url.AbsolutePath} -> {(int)status}");
            context.Response.StatusCode = (int)status;
            if (body != null)
            {
                context.Response.ContentType = "application/json";
                await JsonSerializer.SerializeAsync(context.Response.OutputStream, body);
            }

            context.Response.Close();
        }
    }
}
