using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// A device representation.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Initializes a new instance of <see cref="Device"/>.
        /// </summary>
        /// <param name="id">The device id.</param>
        /// <param name="name">The device name.</param>
        /// <param name="domainId">The device domain id.</param>
        /// <param name="description">The device description.</param>
        /// <param name="deviceTypeId">The device type id.</param>
        /// <param name="parentDeviceId">The device parent device id.</param>
        /// <param name="parentAreaId">The device parent area id.</param>
        /// <param name="tags">The device tags.</param>
        /// <param name="capabilities">The device capabilities</param>
        /// <param name="properties">The device properties.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="domainId"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="deviceTypeId"/> is <c>null</c>.</exception>
        public Device(string id,
            string domainId,
            string name,
            string description,
            string deviceTypeId,
            string parentDeviceId = null,
            string parentAreaId = null,
            IEnumerable<string> capabilities = null,
            IEnumerable<string> tags = null,
            IDictionary<string, string> properties = null)
        {
            // Checks run id, name, domainId, then deviceTypeId, so the first failing one is
            // reported, even though domainId comes before name in the parameter list. Empty
            // strings also throw ArgumentNullException.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(domainId))
            {
                throw new ArgumentNullException(nameof(domainId));
            }

            if (string.IsNullOrEmpty(deviceTypeId))
            {
                throw new ArgumentNullException(nameof(deviceTypeId));
            }

            // The [Required] and [MaxLength(8)] attributes are not checked here. They apply only
            // where data-annotation validation runs. Description, ParentDeviceId and ParentAreaId
            // may be null.
            Id = id;
            DomainId = domainId;
            Name = name;
            Description = description;
            DeviceTypeId = deviceTypeId;
            ParentDeviceId = parentDeviceId;
            ParentAreaId = parentAreaId;
            // Unlike CommandType and DeviceType, this class keeps the caller's instances rather
            // than copies. A lazy sequence is re-enumerated on every read, and later changes to
            // the source show through. Null becomes empty.
            Tags = tags ?? new List<string>();
            // The parameter list puts capabilities before tags, the reverse of the property order,
            // so positional callers must pass them in that order.
            Capabilities = capabilities ?? new List<string>();
            Properties = properties ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        [Required]
        public string Id { get; }

        /// <summary>
        /// Gets the device domain id.
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string DomainId { get; }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        [Required]
        public string Name { get; }

        /// <summary>
        /// Gets the device description.
        /// </summary>
        public string Description { get; }
        
        /// <summary>
        /// Gets the device parent device id.
        /// </summary>
        public string ParentDeviceId { get; }
        
        /// <summary>
        /// Gets the device parent area id.
        /// </summary>
        public string ParentAreaId { get; }

        /// <summary>
        /// Gets the device type id.
        /// </summary>
        [Required]
        public string DeviceTypeId { get; }

        /// <summary>
        /// Gets the device capabilities.
        /// </summary>
        public IEnumerable<string> Capabilities { get; }
        
        /// <summary>
        /// Gets the device tags.
        /// </summary>
        public IEnumerable<string> Tags { get; }

        /// <summary>
        /// Gets the device properties.
        /// </summary>
        public IDictionary<string, string> Properties { get; }
    }
}
