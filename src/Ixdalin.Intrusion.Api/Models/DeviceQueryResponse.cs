using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Object for paged search request response.
    /// </summary>
    public class DeviceQueryResponse : PagedResponse
    {
        /// <summary>
        /// Instantiates a new <see cref="DeviceQueryResponse"/>.
        /// </summary>
        /// <param name="result">The device query results.</param>
        /// <param name="nextCursor">The cursor for the page of items after the reply payload.</param>
        public DeviceQueryResponse(IEnumerable<Device> result, int? nextCursor) : base(nextCursor)
        {
            // The results are copied once into a new list, so later changes to the source sequence
            // don't reach Result. A null result throws from ToList.
            Result = result.ToList();
        }

        /// <summary>
        /// Gets the device query results.
        /// </summary>
        public List<Device> Result { get; }
    }
}
