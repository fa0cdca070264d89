/*
 * Contract to check asynchronously whether a user context holds a given claim type.
 */
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers
{
    public interface IContextClaimsProvider
    {
        Task<bool> HasClaimAsync(string claimType, MessageBroker.Contracts.Payloads.UserContext userContext);
    }
}
