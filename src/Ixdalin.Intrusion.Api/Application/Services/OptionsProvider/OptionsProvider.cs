/*
 * Supplies the RPS-API endpoint configuration, fetching it once over a MassTransit
 * request/response exchange and caching it for later reads. The first read of Options sends a
 * key-value request, passes the returned JSON through Crypt before deserializing it, then passes
 * the user name and password through Crypt as well. UpdateOptions overwrites the cached value at
 * any time, so later reads skip the request entirely. Any failure or empty reply is logged and
 * yields no cached value, so callers get RpsApiEndpoint.Default.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.KeyValues;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.OptionsProvider
{
    internal class OptionsProvider : IOptionsProvider
    {
        private readonly ILogger<OptionsProvider> _logger;
        private readonly IRequestClient<IKeyValueRequest> _requestClient;
        private RpsApiEndpoint? _options;

        public OptionsProvider(ILogger<OptionsProvider> logger, IRequestClient<IKeyValueRequest> requestClient)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _requestClient = requestClient ?? throw new ArgumentNullException(nameof(requestClient));
        }

        /// <summary>
        /// Blocks the calling thread on the async query. Because a failed query returns null, ??=
        /// leaves _options null and the next read queries again, while this read falls back to
        /// Default.
        /// </summary>
        public RpsApiEndpoint Options => (_options ??= GetRpsApiOptionsAsync().GetAwaiter().GetResult()) ?? RpsApiEndpoint.Default;

        public void UpdateOptions(RpsApiEndpoint config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            _logger.LogDebug("Changing RPS-API endpoint to: {0}", config.Address);
            // No lock guards _options, so a concurrent first read of Options may replace this
            // value with the queried one.
            _options = config;
        }

        private async Task<RpsApiEndpoint?> GetRpsApiOptionsAsync()
        {
            try
            {
                // Ask for RPS-API endpoint via MassTransit and return it if successful
                var request = new KeyValueRequest();
                var response = await _requestClient.GetResponse<IKeyValueResponse>(request);
                // Both a missing value and JSON that deserializes to null fall through to the null
                // return below.
                if (response?.Message.Value is { } json &&
                    JsonSerializer.Deserialize<RpsApiEndpoint>(json.Crypt()) is { } conf)
                {
                    _logger.LogDebug("Received RPS-API endpoint configuration: {0}", conf.Address);

                    conf.UserName = conf.UserName.Crypt();
                    conf.Password = conf.Password.Crypt();

                    return conf;
                }
            }
            catch (RequestTimeoutException rte)
            {
                _logger.LogError(rte, "Received timeout exception during initial query of RPS-API endpoint configuration");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load RPS-API endpoint configuration");
            }

            // Reached on timeout, on any other exception, and on an empty or unparsable reply.
            return default;
        }

        private sealed class KeyValueRequest : IKeyValueRequest
        {
            /// <summary>
            /// Only the key identifies what is asked for; the context is left null.
            /// </summary>
            public string Key => IntrusionConstants.RpsApiEndpointConfigKey;

            public KeyValueContext KeyValueContext => default!;
        }
    }
}
