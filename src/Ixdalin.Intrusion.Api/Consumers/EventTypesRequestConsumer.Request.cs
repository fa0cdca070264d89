/*
 * Answers an event-types request: maps it to a query, pages the filtered event types, then maps
 * the page and its next-page offset back to the response contract.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal partial class EventTypesRequestConsumer
    {
        private Task<IEventTypesResponse> HandleRequestAsync(IEventTypesRequest request)
        {
            var query = _mapper.Map<IEventTypesRequest, EventTypeQuery>(request);

            // filter, then page results; one more than requested tells whether there is a next page
            var filtered = FilterEventTypes(query).Skip(query.Skip).Take(query.Take + 1).ToList();
            // With Skip 20 and Take 10, up to 11 items come back; 11 gives a next-page offset of
            // 30, while 10 or fewer give null.
            int? nextPage = filtered.Count > query.Take ? query.Skip + query.Take : (int?)null;

            var eventTypes = _mapper.Map<IEnumerable<Sdk.Integration.Models.EventType>, IEnumerable<MessageBroker.Contracts.Payloads.EventType>>(filtered.Take(query.Take));
            var response = new EventTypeQueryResponse(eventTypes, nextPage);

            return Task.FromResult(_mapper.Map<EventTypeQueryResponse, IEventTypesResponse>(response));
        }
    }
}
