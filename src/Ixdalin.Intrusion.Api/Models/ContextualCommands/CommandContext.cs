using System;
using System.Collections.Generic;

namespace Ixdalin.Intrusion.Api.Models.ContextualCommands
{
    /// <summary>
    /// Holds the status of a bunch of <see cref="CommandType"/> for a given entity. 
    /// </summary>
    public class CommandContext
    {
        /// <summary>
        /// The id of the entity for which the <see cref="Commands"/> are valid. It can be an id for an area or a device.
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// The <see cref="CommandType"/> statuses.
        /// </summary>
        public IEnumerable<CommandStatus> Commands { get; set; }

        /// <summary>
        /// Initializes a new <see cref="CommandContext"/> instance.
        /// </summary>
        /// <param name="sourceId">Id of the entity for which the <paramref name="commands"/> are valid.</param>
        /// <param name="commands">The <see cref="CommandType"/> statuses.</param>
        public CommandContext(string sourceId, IEnumerable<CommandStatus> commands)
        {
            // An empty sourceId throws ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(sourceId))
            {
                throw new ArgumentNullException(nameof(sourceId));
            }
            SourceId = sourceId;
            // commands is kept as given, not copied, so a lazy sequence is re-evaluated on each
            // enumeration. Both properties have public setters, so these checks hold only at
            // construction.
            Commands = commands ?? throw new ArgumentNullException(nameof(commands));
        }
    }
}
