using System;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// A context for a command type.
    /// </summary>
    public class CommandContext
    {
        /// <summary>
        /// Instantiates a new <see cref="CommandContext"/>.
        /// </summary>
        /// <param name="commandTypeId">The command type id of the command type to execute.</param>
        /// <param name="deviceId">The device id of the device to execute the command on.</param>
        /// <exception cref="ArgumentException"><paramref name="commandTypeId"/>is <c>null</c> or empty string.</exception>
        /// <exception cref="ArgumentException"><paramref name="deviceId"/>is <c>null</c> or empty string.</exception>
        public CommandContext(string commandTypeId, string deviceId)
        {
            // commandTypeId is checked first, so when both are invalid the exception names
            // commandTypeId. Null and empty both raise ArgumentException, not
            // ArgumentNullException.
            if (string.IsNullOrEmpty(commandTypeId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(commandTypeId));
            }
            else if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(deviceId));
            }

            // Both properties are get-only, so a constructed context always holds two non-empty
            // ids.
            CommandTypeId = commandTypeId;
            DeviceId = deviceId;
        }

        /// <summary>
        /// Gets the command type id of the command type to execute.
        /// </summary>
        public string CommandTypeId { get; }

        /// <summary>
        /// Gets the device id of the device to execute the command on.
        /// </summary>
        public string DeviceId { get; }
    }
}
