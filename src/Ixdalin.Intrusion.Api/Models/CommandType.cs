using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Represents a command type.
    /// </summary>
    public class CommandType
    {
        /// <summary>
        /// Initializes a new <see cref="CommandType"/>.
        /// </summary>
        /// <param name="id">The command type id.</param>
        /// <param name="domainId">The command type domain id.</param>
        /// <param name="name">The command type name.</param>
        /// <param name="description">The command type description.</param>
        /// <param name="tags">The command type tags.</param>
        /// <param name="properties"> The properties associated to command type.</param>
        /// <param name="categories">The command type categories.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="domainId"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
        public CommandType(string id, string domainId, string name, string description = null,
            IEnumerable<string> tags = null, IDictionary<string, string> properties = null,
            IEnumerable<string> categories = null)
        {
            // Empty strings are rejected as well as null, and both throw ArgumentNullException.
            // Checks run id, domainId, then name, so the first failing one is reported.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(domainId))
            {
                throw new ArgumentNullException(nameof(domainId));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The [MaxLength(8)] on DomainId is not checked by this constructor. It applies only
            // where data-annotation validation runs.
            Id = id;
            DomainId = domainId;
            Name = name;
            Description = description;
            // Tags and Categories are copied into new lists, so later changes to the caller's
            // sequences don't reach this object. Null becomes an empty list.
            Tags = tags?.ToList() ?? new List<string>();
            // Properties keeps the caller's dictionary instance rather than a copy, so edits on
            // either side are shared. Null becomes an empty dictionary.
            Properties = properties ?? new Dictionary<string, string>();
            Categories = categories?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets the command type id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the command type domain id.
        /// </summary>
        [MaxLength(8)]
        public string DomainId { get; }

        /// <summary>
        /// Gets the command type name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the command type description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the command type tags.
        /// </summary>
        public IList<string> Tags { get; }

        /// <summary>
        /// Gets the command type properties.
        /// </summary>
        public IDictionary<string, string> Properties { get; }

        /// <summary>
        /// Gets the command type categories.
        /// </summary>
        public IList<string> Categories { get; }
    }
}
