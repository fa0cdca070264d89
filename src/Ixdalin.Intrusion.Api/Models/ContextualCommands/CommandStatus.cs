using System;
using System.ComponentModel.DataAnnotations;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models.ContextualCommands
{
    /// <summary>
    /// Holds information about the status of a single <see cref="CommandType"/>.
    /// </summary>
    public class CommandStatus
    {
        /// <summary>
        /// The string identifier of the <see cref="CommandType"/>.
        /// </summary>
        public string CommandTypeId { get; set; }
        
        /// <summary>
        /// Reason why the command is not allowed. Otherwise, <c>null</c> if <see cref="CanExecute"/> is <c>true</c>.
        /// </summary>
        public string  ReasonText { get; set; }
        
        /// <summary>
        /// Indicates if the command is allowed or not.
        /// </summary>
        [Required]
        public bool CanExecute { get; set; }

        /// <summary>
        /// Gets the reason for why the command can't be executed.
        /// </summary>
        public ReasonType ReasonType { get; set; }

        /// <summary>
        /// When the status was evaluated on.
        /// </summary>
        [Required]
        public DateTimeOffset EvaluatedOn { get; set; } = DateTimeOffset.UtcNow;
    }
}
