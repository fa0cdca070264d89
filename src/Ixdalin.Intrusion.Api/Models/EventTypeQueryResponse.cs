using System.Collections.Generic;
using System.Linq;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// The response to an <see cref="EventTypeQuery"/>.
    /// </summary>
    public class EventTypeQueryResponse : PagedResponse
    {
        /// <summary>
        /// Instantiates an new <see cref="EventTypeQueryResponse"/>.
        /// </summary>
        /// <param name="result">The event type query results.</param>
        /// <param name="nextCursor">The cursor for the page of items after the reply payload.</param>
        public EventTypeQueryResponse(IEnumerable<EventType> result, int? nextCursor) : base(nextCursor)
        {
            // The results are copied into a new list, so Result is fixed at construction. A null
            // result throws from ToList.
            Result = result.ToList();
        }

        /// <summary>
        /// Gets the event type query results.
        /// </summary>
        public List<EventType> Result { get; }
    }
}
