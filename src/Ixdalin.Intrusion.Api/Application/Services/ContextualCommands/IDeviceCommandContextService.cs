/*
 * Contract to build the contextual command set for one device and user; the alias makes
 * CommandContext the ContextualCommands model type.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using CommandContext = Ixdalin.Intrusion.Api.Models.ContextualCommands.CommandContext;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands
{
    public interface IDeviceCommandContextService
    {
        Task<CommandContext> QueryAsync(string deviceId, MessageBroker.Contracts.Payloads.UserContext userContext);
    }
}
