using System.Collections.Generic;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Used for querying the Api for states.
    /// </summary>
    internal class StatesRequest : IStatesRequest
    {
        /// <inheritdoc />
        public IList<string> EntityIds { get; set; }

        /// <inheritdoc />
        public IList<string> StateTypeIds { get; set; }

        /// <inheritdoc />
        public UserContext UserContext { get; set; }

        /// <inheritdoc />
        public PagingRequest PagingRequest { get; set; }

        /// <inheritdoc />
        public bool IntegrationOnly { get; set; }
    }
}
