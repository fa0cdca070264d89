/*
 * Contract that exposes the current RPS API endpoint options and lets callers replace them.
 */
using Ixdalin.Intrusion.Rps.Integration.Configuration;

namespace Ixdalin.Intrusion.Api.Application.Services.OptionsProvider
{
    public interface IOptionsProvider
    {
        public RpsApiEndpoint Options { get; }

        public void UpdateOptions(RpsApiEndpoint endpoint);
    }
}
