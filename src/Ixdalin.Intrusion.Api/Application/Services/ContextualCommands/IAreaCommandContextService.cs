/*
 * Contract to build the contextual command set for one area and user; CommandContext here is the
 * ContextualCommands model type, not the general Models one.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using CommandContext = Ixdalin.Intrusion.Api.Models.ContextualCommands.CommandContext;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands
{
    public interface IAreaCommandContextService
    {
        Task<CommandContext> QueryAsync(string areaId,
            MessageBroker.Contracts.Payloads.UserContext userContext);
    }
}
