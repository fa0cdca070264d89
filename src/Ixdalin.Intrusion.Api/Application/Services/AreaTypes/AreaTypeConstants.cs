/*
 * Holds string constants naming the area family and the single area type id.
 */
namespace Ixdalin.Intrusion.Api.Application.Services.AreaTypes
{
    internal static class AreaTypeConstants
    {
        // Area Families
        public const string AreaFamily_IAreas = "AreaFamilies.IAreas";

        // Area Type Ids
        public const string AreaTypeId_AreaId = "IArea";
    }
}
