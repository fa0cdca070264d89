namespace Ixdalin.Intrusion.Api.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class BulkCommandContext
    {
        /// <summary>
        /// Both arguments are required. Null or empty input throws ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        public BulkCommandContext(string commandTypeId, IEnumerable<string> deviceIds)
        {
            //Assert
            if(string.IsNullOrEmpty(commandTypeId)) throw new ArgumentException("Value cannot be null or empty.", nameof(commandTypeId));
            // Any() reads only the first element. DeviceIds keeps the sequence without copying, so
            // a lazy sequence is enumerated again on each later use.
            if(deviceIds ==null || !deviceIds.Any()) throw new ArgumentException("Value cannot be null or empty.", nameof(deviceIds));
            
            //Set
            this.CommandTypeId = commandTypeId;
            this.DeviceIds = deviceIds;
        }
        
        /// <summary>
        /// Gets the id that defines the expected capability of the command
        /// </summary>
        public string CommandTypeId { get; }

        /// <summary>
        /// Gets the ids of the devices the command is sent to
        /// </summary>
        public IEnumerable<string> DeviceIds { get; }
    }
}
