// Stand-in for the AMS message contracts (Ixdalin.MessageBroker.Contracts): the payload types that the
// intrusion service reads or constructs, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.MessageBroker.Contracts.Payloads
{
    /// <summary>
    /// The user on whose behalf a request is made: the divisions granted to the user and the user's claims.
    /// </summary>
    public class UserContext
    {
        public IDictionary<string, string> GrantedDivisions { get; set; } = new Dictionary<string, string>();

        public IList<Claim> Claims { get; set; } = new List<Claim>();
    }

    /// <summary>
    /// A claim of a user; boolean claims carry "true" or "false" as value.
    /// </summary>
    public class Claim
    {
        public string Type { get; set; }

        public string Value { get; set; }
    }

    public class PagingRequest
    {
        public string Cursor { get; set; }

        public int? Limit { get; set; }
    }

    public class PagingResponse
    {
        public PagingResponse(string cursor)
        {
            Cursor = cursor;
        }

        public string Cursor { get; }
    }

    public enum ReasonType
    {
        Allowed,
        NotValidForDeviceType,
        NotValidForConfiguration,
        NotValidForDeviceState,
        NoPermission,
        State = NotValidForDeviceState,
        InconsistentState = NotValidForDeviceState,
        Configuration = NotValidForConfiguration,
        PermissionDenied = NoPermission,
    }

    public class ContextualCommand
    {
        public ContextualCommand(string commandTypeId, bool canExecute, ReasonType reasonType, string reasonText, DateTimeOffset evaluatedOn)
        {
            CommandTypeId = commandTypeId;
            CanExecute = canExecute;
            ReasonType = reasonType;
            ReasonText = reasonText;
            EvaluatedOn = evaluatedOn;
        }

        public string CommandTypeId { get; }

        public bool CanExecute { get; }

        public ReasonType ReasonType { get; }

        public string ReasonText { get; }

        public DateTimeOffset EvaluatedOn { get; }
    }

    public class EventType
    {
        public EventType(string id, string domainId, string name, string description,
            IEnumerable<string> tags, IDictionary<string, string> properties, IEnumerable<string> categories)
        {
            Id = id;
            DomainId = domainId;
            Name = name;
            Description = description;
            Tags = tags?.ToList() ?? new List<string>();
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
            Categories = categories?.ToList() ?? new List<string>();
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Description { get; }

        public IList<string> Tags { get; }

        public IDictionary<string, string> Properties { get; }

        public IList<string> Categories { get; }
    }

    public class CommandType : EventType
    {
        public CommandType(string id, string domainId, string name, string description,
            IEnumerable<string> tags, IDictionary<string, string> properties, IEnumerable<string> categories)
            : base(id, domainId, name, description, tags, properties, categories)
        {
        }
    }

    public class DeviceType : EventType
    {
        public DeviceType(string id, string domainId, string name, string description, string deviceFamily,
            IEnumerable<string> tags, IDictionary<string, string> properties, IEnumerable<string> categories,
            IEnumerable<string> eventTypeIds, IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds)
            : base(id, domainId, name, description, tags, properties, categories)
        {
            DeviceFamily = deviceFamily;
            EventTypeIds = eventTypeIds?.ToList() ?? new List<string>();
            StateTypeIds = stateTypeIds?.ToList() ?? new List<string>();
            CommandTypeIds = commandTypeIds?.ToList() ?? new List<string>();
        }

        public string DeviceFamily { get; }

        public IList<string> EventTypeIds { get; }

        public IList<string> StateTypeIds { get; }

        public IList<string> CommandTypeIds { get; }
    }

    public class AreaType : EventType
    {
        public AreaType(string id, string domainId, string name, string description, string areaFamily,
            IEnumerable<string> tags, IDictionary<string, string> properties, IEnumerable<string> categories,
            IEnumerable<string> eventTypeIds, IEnumerable<string> stateTypeIds, IEnumerable<string> commandTypeIds)
            : base(id, domainId, name, description, tags, properties, categories)
        {
            AreaFamily = areaFamily;
            EventTypeIds = eventTypeIds?.ToList() ?? new List<string>();
            StateTypeIds = stateTypeIds?.ToList() ?? new List<string>();
            CommandTypeIds = commandTypeIds?.ToList() ?? new List<string>();
        }

        public string AreaFamily { get; }

        public IList<string> EventTypeIds { get; }

        public IList<string> StateTypeIds { get; }

        public IList<string> CommandTypeIds { get; }
    }

    public class Device
    {
        public Device(string id, string domainId, string name, string description, string deviceTypeId,
            string parentDeviceId, string parentAreaId, IEnumerable<string> capabilities, IEnumerable<string> tags,
            IDictionary<string, string> properties)
        {
            Id = id;
            DomainId = domainId;
            Name = name;
            Description = description;
            DeviceTypeId = deviceTypeId;
            ParentDeviceId = parentDeviceId;
            ParentAreaId = parentAreaId;
            Capabilities = capabilities?.ToList() ?? new List<string>();
            Tags = tags?.ToList() ?? new List<string>();
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Description { get; }

        public string DeviceTypeId { get; }

        public string ParentDeviceId { get; }

        public string ParentAreaId { get; }

        public IList<string> Capabilities { get; }

        public IList<string> Tags { get; }

        public IDictionary<string, string> Properties { get; }
    }

    public class Area
    {
        public Area(string id, string domainId, string name, string description, string areaTypeId,
            string parentAreaId, string parentDeviceId, IEnumerable<string> deviceIds, IEnumerable<string> capabilities,
            IEnumerable<string> tags, IDictionary<string, string> properties)
        {
            Id = id;
            DomainId = domainId;
            Name = name;
            Description = description;
            AreaTypeId = areaTypeId;
            ParentAreaId = parentAreaId;
            ParentDeviceId = parentDeviceId;
            DeviceIds = deviceIds?.ToList() ?? new List<string>();
            Capabilities = capabilities?.ToList() ?? new List<string>();
            Tags = tags?.ToList() ?? new List<string>();
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Description { get; }

        public string AreaTypeId { get; }

        public string ParentAreaId { get; }

        public string ParentDeviceId { get; }

        public IList<string> DeviceIds { get; }

        public IList<string> Capabilities { get; }

        public IList<string> Tags { get; }

        public IDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// An entity (device or area) whose state is kept by the AMS state service.
    /// </summary>
    public class Entity
    {
        public Entity(string entityId, string divisionId)
        {
            EntityId = entityId;
            DivisionId = divisionId;
        }

        public string EntityId { get; }

        public string DivisionId { get; }
    }

    public class StateValue
    {
        public StateValue(string typeId, string value, DateTimeOffset? lastUpdated = null)
        {
            TypeId = typeId;
            Value = value;
            LastUpdated = lastUpdated ?? DateTimeOffset.UtcNow;
        }

        public string TypeId { get; }

        public string Value { get; }

        public DateTimeOffset LastUpdated { get; }
    }

    public class StateEntityValue
    {
        public StateEntityValue(Entity entity, StateValue stateValue)
        {
            Entity = entity;
            StateValue = stateValue;
        }

        public Entity Entity { get; }

        public StateValue StateValue { get; }
    }

    /// <summary>
    /// An event that happened on a device or area, as sent to the AMS event sink.
    /// </summary>
    public class EventSpecification
    {
        public EventSpecification(string eventTypeId, string sourceId, string sourceDivisionId, DateTimeOffset? occurredOn = null)
        {
            EventTypeId = eventTypeId;
            SourceId = sourceId;
            SourceDivisionId = sourceDivisionId;
            OccurredOn = occurredOn ?? DateTimeOffset.UtcNow;
        }

        public string EventTypeId { get; }

        public string SourceId { get; }

        public string SourceDivisionId { get; }

        public DateTimeOffset OccurredOn { get; }
    }

    /// <summary>
    /// Scopes a key-value entry; the service only uses global entries (no context).
    /// </summary>
    public class KeyValueContext
    {
    }
}
