/*
 * Describes a kind of area: its identity within a domain, its family, and the event, state and
 * command type ids, categories, tags and properties it defines. The constructor checks four
 * required strings and gives every collection property a non-null starting value. Every property
 * except DomainId stays settable afterwards.
 */
namespace Ixdalin.Intrusion.Api.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;

    public class AreaType
    {
        public AreaType(
            string id,
            string domainId,
            string name,
            string description,
            string areaFamily,
            IEnumerable<string> tags = null,
            Dictionary<string, string> properties = null,
            IEnumerable<string> categories = null,
            IEnumerable<string> eventTypeIds = null,
            IEnumerable<string> stateTypeIds = null,
            IEnumerable<string> commandTypeIds = null)
        {
            // Empty strings are rejected the same as null, both raising ArgumentNullException;
            // description is the only string argument left unchecked.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (string.IsNullOrEmpty(domainId)) throw new ArgumentNullException(nameof(domainId));
            if (string.IsNullOrEmpty(areaFamily)) throw new ArgumentNullException(nameof(areaFamily));

            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.DomainId = domainId;
            this.AreaFamily = areaFamily;
            // ToList copies the caller's sequence, e.g. passing an array of two tags yields a new
            // two-item list independent of that array.
            this.Tags = tags?.ToList() ?? new List<string>();
            // Unlike the sequences, a supplied properties dictionary is stored as passed rather
            // than copied, so later changes by the caller show here.
            this.Properties = properties ?? new Dictionary<string,string>();
            this.EventTypeIds = eventTypeIds?.ToList() ?? new List<string>();
            this.StateTypeIds = stateTypeIds?.ToList() ?? new List<string>();
            this.CommandTypeIds = commandTypeIds?.ToList() ?? new List<string>();
            this.Categories = categories?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets ID of instance
        /// </summary>
        [MaxLength(32)]
        public string Id { get; set; }

        /// <summary>
        /// The domain where asset belongs. Asset IDs are unique per domain. 
        /// In BIS/COD terms, this is FQDN
        /// </summary>
        [MaxLength(8)]
        public string DomainId { get; }

        /// <summary>
        /// Gets the instance's display name
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        public string AreaFamily { get; set; }

        public List<string> EventTypeIds { get; set; }

        public List<string> StateTypeIds { get; set; }

        public List<string> CommandTypeIds { get; set; }
        
        public List<string> Categories { get; set; }
        
        public List<string> Tags { get;set; }
        
        public Dictionary<string, string> Properties { get; set; }
    }
}
