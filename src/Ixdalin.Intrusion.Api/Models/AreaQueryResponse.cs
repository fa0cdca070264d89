/*
 * Wraps one page of areas together with the next cursor kept by the paged base.
 */
namespace Ixdalin.Intrusion.Api.Models
{
    using System.Collections.Generic;
    using System.Linq;

    public class AreaQueryResponse : PagedResponse
    {
        public AreaQueryResponse(IEnumerable<Area> result, int? nextCursor) : base(nextCursor)
        {
            // ToList enumerates result once, and a null result throws.
            this.Result = result.ToList();
        }

        public List<Area> Result { get; }
    }
}
