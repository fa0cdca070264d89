using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Object for paged search request response.
    /// </summary>
    public class CommandTypeQueryResponse : PagedResponse
    {
        /// <summary>
        /// Instantiates a new <see cref="CommandTypeQueryResponse"/>.
        /// </summary>
        /// <param name="result">The command type query results.</param>
        /// <param name="nextCursor">The cursor for the page of items after the reply payload.</param>
        public CommandTypeQueryResponse(IEnumerable<CommandType> result, int? nextCursor) : base(nextCursor)
        {
            // The results are copied into a list, so the response holds a fixed snapshot. A null
            // result throws ArgumentNullException from ToList.
            Result = result.ToList();
        }

        /// <summary>
        /// Gets the command type query results.
        /// </summary>
        public List<CommandType> Result { get; }
    }
}
