/*
 * Contract giving command rules a device's offline status and the states of a source for a user
 * context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers
{
    public interface IContextStateProvider
    {
        Task<bool> IsOfflineAsync(UserContext userContext, string deviceId);

        /// <summary>
        /// Leaving stateTypeId at its null default omits the state-type argument, so callers can
        /// ask without naming one.
        /// </summary>
        Task<IReadOnlyCollection<State>> GetStatesAsync(UserContext userContext, string sourceId, string stateTypeId = null);
    }
}
