/*
 * Checks whether an RPS-API endpoint configuration works by building a token-authenticated client
 * and making one real call that lists scheduled task status. The outcome is returned as a response
 * carrying an HTTP-like code rather than thrown: 200 on success, otherwise a code chosen from the
 * exception type. Only a null configuration throws to the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading.Tasks;

using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;

namespace Ixdalin.Intrusion.Api.Application.Services.RpsEndpointValidator
{
    internal class RpsApiEndpointValidationService : IRpsApiEndpointValidationService
    {
        private readonly ILogger<RpsApiEndpointValidationService> _logger;
        private readonly IRpsApiClientFactory _clientFactory;

        public RpsApiEndpointValidationService(
            ILogger<RpsApiEndpointValidationService> logger,
            IRpsApiClientFactory clientFactory)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        public async Task<IRpsApiEndpointValidationResponse> ValidateAsync(RpsApiEndpoint config)
        {
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            try
            {
                using IRpsApiClient client = await CreateRpsApiClientAsync(config);

                // A null client reaches the general catch below, where it is logged and mapped to
                // 500.
                if (client is null)
                {
                    throw new Exception("Failed to create client instance.");
                }

                // The result is discarded. The call only proves that the address and credentials
                // work together.
                await client.ScheduledTasks
                    .GetAllTaskStatusAsync();

                return new RpsApiEndpointValidationResponse(200);
            }
            catch (HttpOperationException e)
            {
                // A 400 reply means the server was reached and answered, so the endpoint counts as
                // valid. Any other HTTP status goes unlogged to HandleException, where it matches
                // no mapped type and becomes 500.
                if (e.Response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new RpsApiEndpointValidationResponse(200);
                }

                return HandleException(e);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to establish RPS-API endpoint connection");
                return HandleException(e);
            }
        }

        /// <summary>
        /// Maps SecurityException to 401, HttpRequestException to 404, and anything else to 500,
        /// passing the exception message through unchanged.
        /// </summary>
        private static IRpsApiEndpointValidationResponse HandleException(Exception exception) =>
            exception switch
            {
                SecurityException e => new RpsApiEndpointValidationResponse(errorCode: 401, errorMsg: e.Message),
                HttpRequestException e => new RpsApiEndpointValidationResponse(errorCode: 404, errorMsg: e.Message),
                _ => new RpsApiEndpointValidationResponse(errorCode: 500, errorMsg: exception.Message)
            };

        private Task<IRpsApiClient> CreateRpsApiClientAsync(RpsApiEndpoint config)
        {
            // This runs inside ValidateAsync's try block, so a malformed authority or endpoint
            // address ends as a 500 response rather than an exception. The delegate captures one
            // provider and requests tokens with the configured user name and password.
            var tokenProvider = new RpsApiClientTokenProvider(tokenEndpoint: new Uri(config.AuthorityUrl));

            return _clientFactory.CreateAsync(
                new Uri(config.Address),
                c =>
                {
                    c.AccessTokenProvider = () => tokenProvider.GetTokenAsync(config.UserName, config.Password);
                });
        }

        private class RpsApiEndpointValidationResponse : IRpsApiEndpointValidationResponse
        {
            /// <summary>
            /// errorCode must be at least 1. Success also goes through this constructor, as 200
            /// with no message.
            /// </summary>
            public RpsApiEndpointValidationResponse(int errorCode, string errorMsg = null)
            {
                if (errorCode < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(errorCode));
                }

                ErrorCode = errorCode;

                // Optional properties.
                ErrorMessage = errorMsg;
            }

            public int ErrorCode { get; }

            public string ErrorMessage { get; }
        }
    }
}
