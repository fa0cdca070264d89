using System;

namespace Ixdalin.Intrusion.Api.Models.ContextualCommands
{
    /// <summary>
    /// Holds the value of a state for a given entity. 
    /// </summary>
    public class State
    {
        /// <summary>
        /// The id of the entity for which the <see cref="State"/> is valid. It can be an id for an area or a device.
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// The state type id.
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// The <see cref="Value"/> as string.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The <see cref="LastUpdated"/> time.
        /// </summary>
        public DateTimeOffset LastUpdated { get; set; }
    }
}
