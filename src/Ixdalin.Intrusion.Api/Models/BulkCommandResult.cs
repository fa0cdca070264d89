using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Commands;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Holds the result of a bulk command execution operation.
    /// </summary>
    public sealed class BulkCommandResult : IBulkCommandExecutionResponse
    {
        /// <summary>
        /// Initializes a new <see cref="BulkCommandResult"/> instance.
        /// </summary>
        /// <param name="responses">The responses received for each command.</param>
        public BulkCommandResult(IEnumerable<ICommandExecutionResponse> responses)
        {
            // The sequence is copied into a new list once, so a lazy query runs only here and
            // later changes to the source don't reach Responses. A null argument throws.
            Responses = responses?.ToList() ?? throw new ArgumentNullException(nameof(responses));
        }
        
        /// <summary>
        /// Gets the responses received for each command.      
        /// </summary>
        public IEnumerable<ICommandExecutionResponse> Responses { get; }
    }
}
