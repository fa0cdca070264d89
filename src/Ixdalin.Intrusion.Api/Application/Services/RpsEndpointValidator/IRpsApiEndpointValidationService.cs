using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.RpsEndpointValidator
{
    /// <summary>
    /// Validate the RPS endpoint config
    /// </summary>
    public interface IRpsApiEndpointValidationService
    {
        /// <summary>
        /// Validate the endpoint configuration
        /// </summary>
        Task<IRpsApiEndpointValidationResponse> ValidateAsync(RpsApiEndpoint config);
    }
}
