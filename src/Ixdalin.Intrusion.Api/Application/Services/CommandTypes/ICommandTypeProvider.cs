/*
 * Contract to run a command type query, returning a query response, or to fetch one command type
 * by id.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;

namespace Ixdalin.Intrusion.Api.Application.Services.CommandTypes
{
    public interface ICommandTypeProvider
    {
        Task<CommandTypeQueryResponse> GetCommandTypesAsync(CommandTypeQuery query);
        Task<CommandType> GetCommandTypeAsync(string commandTypeId);
    }
}
