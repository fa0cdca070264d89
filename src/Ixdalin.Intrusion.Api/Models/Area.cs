namespace Ixdalin.Intrusion.Api.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Immutable area: every property is get-only and set once here, so a changed area needs a new
    /// instance.
    /// </summary>
    public class Area
    {
        public Area(string id, string domainId, string name, string description, string areaTypeId, string parentAreaId, string parentDeviceId, IEnumerable<string> deviceIds = null, IEnumerable<string> capabilities = null, IEnumerable<string> tags = null, IDictionary<string,string> properties =null)
        {
            // Empty strings are rejected as well as null, still as ArgumentNullException.
            // Description and both parent ids may be null.
            if(string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if(string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if(string.IsNullOrEmpty(domainId)) throw new ArgumentNullException(nameof(domainId));
            if(string.IsNullOrEmpty(areaTypeId)) throw new ArgumentNullException(nameof(areaTypeId));
            
            this.Id = id;
            this.DomainId = domainId;
            this.Name = name;
            this.Description = description;
            this.AreaTypeId = areaTypeId;
            this.ParentAreaId = parentAreaId;
            this.ParentDeviceId = parentDeviceId;
            // Null collections become empty ones, so these four properties are never null.
            // Non-null arguments are stored by reference: a caller's later changes show through,
            // and a lazy sequence is evaluated again on each enumeration.
            this.Tags = tags ?? new List<string>();
            this.DeviceIds = deviceIds ?? new List<string>();
            this.Capabilities = capabilities ?? new List<string>();
            this.Properties = properties ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets ID of instance
        /// </summary>
        [Required]
        public string Id{ get; }

        /// <summary>
        /// The domain where asset belongs. Asset IDs are unique per domain. 
        /// In BIS/COD terms, this is FQDN
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string DomainId { get; }

        /// <summary>
        /// Gets display name of instance
        /// </summary>
        [Required]
        public string Name{ get;}

        public string Description{ get; }

        public string ParentAreaId { get; }
        
        public string ParentDeviceId { get; }
        /// <summary>
        /// Gets the instance type - Car, Phone, Room, Group, Elevator ...
        /// </summary>
        [Required]
        public string AreaTypeId { get;}

        public IEnumerable<string> DeviceIds { get;}
       
        public IEnumerable<string> Capabilities { get; }
        
        public IEnumerable<string> Tags { get; }
        
        /// <summary>
        ///  This is a dictionary of arbitrary key-value pairs enabling additional domain-specific information for 
        ///  a device (or area) that's not exposed as a first class property. This dictionary should contain one 
        ///  entry with the key "Parser", which should be further nested dictionary. The "Parser" dictionary should 
        ///  contain a key that is equal to the AreaTypeId of this area, where the value is a dictionary of arbitrary 
        ///  key-value pairs. An example is shown below:
        ///  {
        ///      "Parser" : {
        ///          "IntrusionArea" : {
        ///              "SectionType" : "FireSection"
        ///          }
        ///      }
        ///  }
        /// </summary>
        public IDictionary<string, string> Properties { get; }
    }
}
