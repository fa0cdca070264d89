/*
 * Holds the configuration key string naming the RPS API endpoint setting.
 */
namespace Ixdalin.Intrusion.Api
{
    internal static class IntrusionConstants
    {
        // Configuration Keys
        public const string RpsApiEndpointConfigKey = "RPS-API-Endpoint";
    }
}
