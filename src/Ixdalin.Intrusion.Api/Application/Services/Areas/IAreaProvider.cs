/*
 * Contract to run an area query and to fetch a single area by id for a given user context.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;

namespace Ixdalin.Intrusion.Api.Application.Services.Areas
{
    public interface IAreaProvider
    {
        Task<AreaQueryResponse> QueryAsync(AreaQuery query);

        Task<Area> GetAsync(string areaId, MessageBroker.Contracts.Payloads.UserContext userContext);
    }
}
