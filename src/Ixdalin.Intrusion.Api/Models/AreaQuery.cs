/*
 * Holds an area lookup: optional area and area type filters, a required user context, and
 * skip/take handed to the paged base.
 */
namespace Ixdalin.Intrusion.Api.Models
{
    using System;

    using Ixdalin.MessageBroker.Contracts.Payloads;

    public class AreaQuery : PagedQuery
    {
        public AreaQuery(string areaId, string areaTypeId, UserContext userContext, int? skip = null, int? take = null) : base(skip, take)
        {
            this.AreaId = areaId;
            this.AreaTypeId = areaTypeId;
            // A null context throws; both filters may be null.
            this.UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        }

        public string AreaId { get; }
        
        public string AreaTypeId { get; }
        
        public UserContext UserContext { get; }
    }
}
