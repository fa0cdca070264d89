using System.Collections.Generic;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Commands;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Holds the result of a command execution operation.
    /// </summary>
    public sealed class CommandResult : ICommandExecutionResponse
    {
        /// <summary>
        /// Initializes a new <see cref="CommandResult"/> instance.
        /// </summary>
        /// <param name="success">The result of the command execution.</param>
        /// <param name="errorMessage">The associated error message, if any.</param>
        /// <param name="errorCode">The associated error code, if any.</param>
        private CommandResult(bool success, string errorMessage = null, int errorCode = 0)
        {
            // Private, so results come only from Ok, Error and NotFound. The defaults give a null
            // message and code 0.
            Success = success;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the result of the command execution.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets the associated error code, if any.
        /// </summary>
        public int ErrorCode { get; }
        
        /// <summary>
        /// Gets the associated error message, if any.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets responses received payload.
        /// </summary>
        public IDictionary<string, string> Payload { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Creates a command response indicating that the command was accepted for execution. 
        /// </summary>
        public static CommandResult Ok()
        {
            // A success carries ErrorCode 0 and a null ErrorMessage. Payload starts empty and
            // callers add entries through the dictionary.
            return new CommandResult(true);
        }

        /// <summary>
        /// Creates a command response indicating that the execution failed.
        /// </summary>
        /// <param name="errorCode">The associated error code.</param>
        /// <param name="errorMessage">The associated error message.</param>
        public static CommandResult Error(int errorCode, string errorMessage)
        {
            // Error accepts code 0 as well, so Success, not ErrorCode, tells failure apart.
            return new CommandResult(false, errorMessage, errorCode);
        }

        /// <summary>
        /// Creates a command response indicating that the command could not be found.
        /// </summary>
        /// <param name="errorMessage">The associated error message.</param>
        public static CommandResult NotFound(string errorMessage)
        {
            // NotFound is Error(404, message), with Success false and the HTTP not-found number as
            // the code.
            return Error(404, errorMessage);
        }
    }
}
