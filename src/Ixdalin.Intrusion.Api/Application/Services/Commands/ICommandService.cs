/*
 * Contract to execute one command from a CommandContext, or several from a BulkCommandContext,
 * returning a sequence of CommandResult.
 */
using Ixdalin.Intrusion.Api.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.Commands
{
    public interface ICommandService
    {
        Task<CommandResult> ExecuteCommandAsync(CommandContext context);
        Task<IEnumerable<CommandResult>> ExecuteBulkCommandAsync(BulkCommandContext context);
    }
}
