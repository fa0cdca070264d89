/*
 * Contract for listing all area types and for looking one up by its string id.
 */
using System.Collections.Generic;
using Ixdalin.Intrusion.Api.Models;

namespace Ixdalin.Intrusion.Api.Application.Services.AreaTypes
{
    public interface IAreaTypeProvider
    {
        IReadOnlyList<AreaType> GetAreaTypes();

        AreaType GetAreaType(string areaTypeId);
    }
}
