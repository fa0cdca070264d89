using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Represents an device type.
    /// </summary>
    public class DeviceType
    {
        /// <summary>
        /// Initializes a new <see cref="DeviceType"/>.
        /// </summary>
        /// <param name="id">The device type id.</param>
        /// <param name="domainId">The device type domain id.</param>
        /// <param name="name">The device type name.</param>
        /// <param name="description">The device type description.</param>
        /// <param name="tags">The device type tags.</param>
        /// <param name="properties">The device type properties.</param>
        /// <param name="categories">The device type categories.</param>
        /// <param name="eventTypeIds">The device type event type ids.</param>
        /// <param name="commandTypeIds">The device type command type ids.</param>
        /// <param name="stateTypeIds">The device type state type ids.</param>
        /// <param name="deviceFamily">The device family.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="domainId"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="deviceFamily"/> is <c>null</c>.</exception>
        public DeviceType(string id, string domainId, string name, string description,
            string deviceFamily,
            IEnumerable<string> tags = null,
            Dictionary<string, string> properties = null,
            IEnumerable<string> categories = null,
            IEnumerable<string> eventTypeIds = null,
            IEnumerable<string> stateTypeIds = null,
            IEnumerable<string> commandTypeIds = null)
        {
            // Checks run id, name, domainId, then deviceFamily, regardless of parameter order.
            // Empty strings also throw ArgumentNullException. description may be null.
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

            if (string.IsNullOrEmpty(deviceFamily))
            {
                throw new ArgumentNullException(nameof(deviceFamily));
            }

            // The [MaxLength(32)] on Id and [MaxLength(8)] on DomainId are not enforced here. Id,
            // Name, Description, DeviceFamily and the collections have public setters, so the
            // non-empty checks hold only at construction. DomainId is get-only.
            Id = id;
            Name = name;
            Description = description;
            DomainId = domainId;
            DeviceFamily = deviceFamily;
            // The id, tag and category sequences are copied into new lists, and null becomes an
            // empty list. Properties instead keeps the caller's dictionary instance.
            Tags = tags?.ToList() ?? new List<string>();
            // This dictionary is not copied: the caller and this object share one instance, so an
            // edit on either side shows on both.
            Properties = properties ?? new Dictionary<string, string>();
            EventTypeIds = eventTypeIds?.ToList() ?? new List<string>();
            // The parameter list puts stateTypeIds before commandTypeIds, so positional callers
            // must follow that order.
            StateTypeIds = stateTypeIds?.ToList() ?? new List<string>();
            CommandTypeIds = commandTypeIds?.ToList() ?? new List<string>();
            Categories = categories?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets the device type id.
        /// </summary>
        [MaxLength(32)]
        public string Id { get; set; }

        /// <summary>
        /// Gets the device type domain id.
        /// </summary>
        [MaxLength(8)]
        public string DomainId { get; }

        /// <summary>
        /// Gets the device type name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the device type description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the device type device family.
        /// </summary>
        public string DeviceFamily { get; set; }

        /// <summary>
        /// Gets the device type event type ids.
        /// </summary>
        public List<string> EventTypeIds { get; set; }

        /// <summary>
        /// Gets the device type state type ids.
        /// </summary>
        public List<string> StateTypeIds { get; set; }

        /// <summary>
        /// Gets the device type command type ids.
        /// </summary>
        public List<string> CommandTypeIds { get; set; }

        /// <summary>
        /// Gets the device type categories.
        /// </summary>
        public List<string> Categories { get; set; }
        
        /// <summary>
        /// Gets the device type tags.
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// Gets the device type properties.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
    }
}
