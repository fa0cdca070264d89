/*
 * Builds a fixed catalogue of intrusion event types once, at construction, and serves lookups from
 * it. The constructor takes the array from BuildEventTypes and checks identifier and domain
 * lengths. It then adds alarm and state-change categories based on the dotted segments of each
 * identifier, fills in default visibility and category-description properties, and indexes the
 * entries by identifier. GetEventType and GetEventTypes only read the resulting dictionary, which
 * nothing writes after the constructor, and each logs a debug line per call. Any entry that breaks
 * a length rule or repeats an identifier makes construction throw, so no partial catalogue is ever
 * served.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Intrusion.Api.Properties;
using Ixdalin.Intrusion.Sdk.Integration.Models;
using Ixdalin.Intrusion.Sdk.Integration.Services.EventTypes;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.EventTypes
{
    /// <inheritdoc />
    internal class EventTypeProvider : IEventTypeProvider
    {
        /// <summary>
        /// LUT containing all known event types
        /// </summary>
        private readonly Dictionary<string, EventType> _eventTypes;

        /// <summary>
        /// Used only for the debug trace lines written by GetEventType and GetEventTypes; the
        /// constructor checks it but does not log anything itself.
        /// </summary>
        private readonly ILogger<EventTypeProvider> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventTypeProvider"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="logger"/> is <see langword="null" /></exception>
        public EventTypeProvider(ILogger<EventTypeProvider> logger)
        {
            // Checked first, so a null logger fails before any event type is built or validated.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The loop below changes these entries in place, and ToDictionary then indexes the
            // same objects, so the added categories and properties are part of what lookups
            // return.
            var eventTypeList = BuildEventTypes();
            // Each entry is validated and then enriched in place; the first failing entry stops
            // construction and leaves the remaining entries unprocessed.
            foreach (var eventType in eventTypeList)
            {
                // Identifiers are capped at 32 characters; the longest shown,
                // "AREA.ALARM.BURGLARYSUPERVISORY", has 30, so adding a longer identifier to
                // BuildEventTypes makes the constructor throw.
                if (eventType.Id.Length > 32)
                {
                    // Thrown from the constructor, so a bad catalogue entry surfaces as a failure
                    // to create the provider rather than at lookup time.
                    throw new Exception("Max. event type identifier length exceeded");
                }

                // Domain identifiers are capped at 8 characters; every shown entry uses "IP",
                // which has 2.
                if (eventType.DomainId.Length > 8)
                {
                    // Raised from the constructor in the same way as the identifier length check
                    // above.
                    throw new Exception("Max. domain length exceeded");
                }

                // Plain substring match with the dots included, so "AREA.ALARM.FIREALARM" gets the
                // alarm category, while an identifier starting with "ALARM." (no preceding dot) or
                // a segment such as ".ALARMS" would not match. The check on the existing
                // categories keeps an entry that already lists the category from getting a
                // duplicate.
                if (eventType.Id.Contains(".ALARM.") && !eventType.Categories.Contains("AmsEventCategories.Alarm"))
                {
                    // Appended to the entry's existing categories; categories passed in
                    // BuildEventTypes, such as "EventCategories.Warning", are kept alongside it.
                    eventType.Categories.Add("AmsEventCategories.Alarm");
                }

                // Same substring rule for the ".ST." segment: "IPANEL.ST.BAT.OK" matches, and so
                // does "POINT.FAULT.ST.NORMAL" because the segment may appear anywhere, while
                // "IPANEL.EV.GENERIC" receives neither this nor the alarm category.
                if (eventType.Id.Contains(".ST.") && !eventType.Categories.Contains("AmsEventCategories.DeviceStateChanged"))
                {
                    // An identifier containing both ".ALARM." and ".ST." would receive both
                    // categories; none of the shown entries does.
                    eventType.Categories.Add("AmsEventCategories.DeviceStateChanged");
                }

                // Defaults visibility to true only when the entry has not set the key itself, so
                // an explicit value given in BuildEventTypes would win; no shown entry sets it.
                if (!eventType.Properties.ContainsKey("AmsEventType.IsVisible"))
                {
                    // bool.TrueString is "True", so the stored value is the .NET string form of
                    // the boolean rather than a lowercase JSON literal.
                    eventType.Properties.Add("AmsEventType.IsVisible", bool.TrueString);
                }

                // Same default-unless-present rule for the category description; every shown entry
                // receives it, because none defines this key.
                if (!eventType.Properties.ContainsKey("AmsEventCategories.6666.EventCategoryJson"))
                {
                    // The JSON is stored as a single string value whose "Number" repeats the
                    // number embedded in the key; changing one without the other leaves the key
                    // and its description out of step.
                    eventType.Properties.Add("AmsEventCategories.6666.EventCategoryJson", "{\"Symbol\":\"Intrusion\",\"Name\":\"Intrusion\",\"Number\":\"6666\",\"IsVisible\":true}");
                }
            }

            // Keys use the default string comparer, so lookups are ordinal and case-sensitive; two
            // entries with the same Id make ToDictionary throw an ArgumentException, and that
            // happens only after the loop has already changed every entry.
            _eventTypes = eventTypeList.ToDictionary(x => x.Id);
        }

        /// <inheritdoc />
        public EventType GetEventType(string eventTypeId)
        {
            // Empty and null are both rejected with ArgumentNullException, so an empty string
            // raises the same exception as null instead of returning null like other unknown
            // identifiers.
            if (string.IsNullOrEmpty(eventTypeId))
            {
                throw new ArgumentNullException(nameof(eventTypeId));
            }

            // Logged before the lookup, so requests for identifiers that are not in the catalogue
            // are traced as well.
            _logger.LogDebug("Received request for event type: {0}", eventTypeId);

            // An identifier not in the catalogue yields null rather than an exception; for example
            // "area.st.unknown" returns null because the match is case-sensitive, while
            // "AREA.ST.UNKNOWN" returns the entry built in BuildEventTypes.
            return !_eventTypes.TryGetValue(eventTypeId, out var result)
                ? null
                : result;
        }

        /// <inheritdoc />
        public IReadOnlyList<EventType> GetEventTypes()
        {
            // Logged on every call; the method takes no arguments and has no failure path of its
            // own.
            _logger.LogDebug("Received request for event types");

            // Copies the dictionary values into a new list on every call and wraps it read-only,
            // so callers cannot add or remove entries in the catalogue; the list holds one element
            // per identifier, as many as BuildEventTypes produced.
            return _eventTypes.Values.ToList().AsReadOnly();
        }

        /// <summary>
        /// Builds the event types.
        /// </summary>
        /// <returns>The list of all known event types</returns>
        [NotNull]
        private static IEnumerable<EventType> BuildEventTypes()
        {
            // The catalogue itself: every entry uses domain "IP" and takes its display name from
            // the Resource strings, and all but the generic entry carry an "AmsEventType.Format"
            // property from Resource. Entries whose identifier contains ".ST." or ".ALARM." need
            // no explicit category for that, since the constructor adds it; only extra ones such
            // as "EventCategories.Warning" are listed here. The POINT entries also pass a
            // transientTypes array holding "Transient". Identifiers must stay unique and within
            // the constructor's length limits.
            var eventTypeList = new[]
            {
                new EventType(
                    "IPANEL.EV.GENERIC",
                    "IP",
                    Resource.EventTypeName_GenericEvent),

                // Panel/Key SDK1 mapping
                new EventType(
                    "IPANEL.ST.CON.ONLINE",
                    "IP",
                    Resource.EventTypeName_PanelConnStateOnline,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelConnStateOnline } }),
                new EventType(
                    "IPANEL.ST.CON.OFFLINE",
                    "IP",
                    Resource.EventTypeName_PanelConnStateOffline,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelConnStateOffline } },
                    categories: new List<string> { "EventCategories.Warning" }),
                new EventType(
                    "IPANEL.ST.BAT.OK",
                    "IP",
                    Resource.EventTypeName_PanelBatteryStateOK,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelBatteryStateOK } }),
                new EventType(
                    "IPANEL.ST.BAT.MISSING",
                    "IP",
                    Resource.EventTypeName_PanelBatteryStateMissing,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelBatteryStateMissing } }),
                new EventType(
                    "IPANEL.ST.BAT.ALERT",
                    "IP",
                    Resource.EventTypeName_PanelBatteryStateAlert,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelBatteryStateAlert } },
                    categories: new List<string> { "EventCategories.Warning" }),
                new EventType(
                    "IPANEL.ST.BAT.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_PanelBatteryStateUnknown,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelBatteryStateUnknown } }),
                new EventType(
                    "IPANEL.ST.PWR.OK",
                    "IP",
                    Resource.EventTypeName_PanelPowerStateOk,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelPowerStateOk } }),
                new EventType(
                    "IPANEL.ST.PWR.ALERT",
                    "IP",
                    Resource.EventTypeName_PanelPowerStateAlert,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelPowerStateAlert } },
                    categories: new List<string> { "EventCategories.Warning" }),
                new EventType(
                    "IPANEL.ST.PWR.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_PanelPowerStateUnknown,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelPowerStateUnknown } }),
                new EventType(
                    "IPANEL.ST.EVENTLOG.OK",
                    "IP",
                    Resource.EventTypeName_PanelEventLogStateOk,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelEventLogStateOk } }),
                new EventType(
                    "IPANEL.ST.EVENTLOG.OVERFLOW",
                    "IP",
                    Resource.EventTypeName_PanelEventLogStateOverflow,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelEventLogStateOverflow } },
                    categories: new List<string> { "EventCategories.Warning" }),
                new EventType(
                    "IPANEL.ST.EVENTLOG.ALERT",
                    "IP",
                    Resource.EventTypeName_PanelEventLogStateAlert,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelEventLogStateAlert } },
                    categories: new List<string> { "EventCategories.Warning" }),
                new EventType(
                    "IPANEL.ST.EVENTLOG.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_PanelEventLogStateUnknown,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PanelEventLogStateUnknown } }),

                // Area SDK1 mapping
                new EventType(
                    "AREA.ST.RDY2ARM.READY",
                    "IP",
                    Resource.EventTypeName_AreaReadyToArmState,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaReadyToArmState } }),
                new EventType(
                    "AREA.ST.RDY2ARM.NOT_READY",
                    "IP",
                    Resource.EventTypeName_AreaNotReadyToArmState,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaNotReadyToArmState } }),
                new EventType(
                    "AREA.ST.ALL_ON_ENTRY_DELAY",
                    "IP",
                    Resource.EventTypeName_AreaStateAllOnEntryDelay,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateAllOnEntryDelay } }),
                new EventType(
                    "AREA.ST.ALL_ON_EXIT_DELAY",
                    "IP",
                    Resource.EventTypeName_AreaStateAllOnExitDelay,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateAllOnExitDelay } }),
                new EventType(
                    "AREA.ST.ALL_ON_INSTANT_ARMED",
                    "IP",
                    Resource.EventTypeName_AreaStateAllOnInstantArmed,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateAllOnInstantArmed } }),
                new EventType(
                    "AREA.ST.AREA_DISABLED",
                    "IP",
                    Resource.EventTypeName_AreaStateDisabled,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateDisabled } }),
                new EventType(
                    "AREA.ST.AREA_ON",
                    "IP",
                    Resource.EventTypeName_AreaStateAreaOn,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateAreaOn } }),
                new EventType(
                    "AREA.ST.AREA_DISARMED",
                    "IP",
                    Resource.EventTypeName_AreaStateDisarmed,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateDisarmed } }),
                new EventType(
                    "AREA.ST.PART_ON_DELAY",
                    "IP",
                    Resource.EventTypeName_AreaStatePartOnDelay,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStatePartOnDelay } }),
                new EventType(
                    "AREA.ST.PART_ON_ENTRY_DELAY",
                    "IP",
                    Resource.EventTypeName_AreaStatePartOnEntryDelay,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStatePartOnEntryDelay } }),
                new EventType(
                    "AREA.ST.PART_ON_EXIT_DELAY",
                    "IP",
                    Resource.EventTypeName_AreaStatePartOnExitDelay,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStatePartOnExitDelay } }),
                new EventType(
                    "AREA.ST.NOT_SET",
                    "IP",
                    Resource.EventTypeName_AreaStateNotSet,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateNotSet } }),
                new EventType(
                    "AREA.ST.PART_ON_INSTANT",
                    "IP",
                    Resource.EventTypeName_AreaStatePartOnInstant,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStatePartOnInstant } }),
                new EventType(
                    "AREA.ST.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_AreaStateUnknown,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaStateUnknown } }),
                new EventType(
                    "AREA.ALARM.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_AreaAlarmUnknown,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmUnknown } }),
                new EventType(
                    "AREA.ALARM.BURGLARYTROUBLE",
                    "IP",
                    Resource.EventTypeName_AreaAlarmBurglaryTrouble,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmBurglaryTrouble } }),
                new EventType(
                    "AREA.ALARM.BURGLARYSUPERVISORY",
                    "IP",
                    Resource.EventTypeName_AreaAlarmBurglarySupervisory,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmBurglarySupervisory } }),
                new EventType(
                    "AREA.ALARM.GASTROUBLE",
                    "IP",
                    Resource.EventTypeName_AreaAlarmGasTrouble,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmGasTrouble } }),
                new EventType(
                    "AREA.ALARM.GASSUPERVISORY",
                    "IP",
                    Resource.EventTypeName_AreaAlarmGasSupervisory,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmGasSupervisory } }),
                new EventType(
                    "AREA.ALARM.FIRETROUBLE",
                    "IP",
                    Resource.EventTypeName_AreaAlarmFireTrouble,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmFireTrouble } }),
                new EventType(
                    "AREA.ALARM.BURGLARYALARM",
                    "IP",
                    Resource.EventTypeName_AreaAlarmBurglaryAlarm,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmBurglaryAlarm } }),
                new EventType(
                    "AREA.ALARM.PERSONALEMERGENCY",
                    "IP",
                    Resource.EventTypeName_AreaAlarmPersonalEmergency,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmPersonalEmergency } }),
                new EventType(
                    "AREA.ALARM.GASALARM",
                    "IP",
                    Resource.EventTypeName_AreaAlarmGasAlarm,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmGasAlarm } }),
                new EventType(
                    "AREA.ALARM.FIREALARM",
                    "IP",
                    Resource.EventTypeName_AreaAlarmFireAlarm,
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_AreaAlarmFireAlarm } }),

                // Point SDK1 mapping
                new EventType(
                    "POINT.ST.NORMAL",
                    "IP",
                    Resource.EventTypeName_PointState_Normal,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointState_Normal } }),
                new EventType(
                    "POINT.ST.OPEN",
                    "IP",
                    Resource.EventTypeName_PointState_Open,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointState_Open } }),
                new EventType(
                    "POINT.ST.MISSING",
                    "IP",
                    Resource.EventTypeName_PointState_Missing,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointState_Missing } }),
                new EventType(
                    "POINT.ST.SHORT",
                    "IP",
                    Resource.EventTypeName_PointState_Short,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointState_Short } }),
                new EventType(
                    "POINT.ST.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_PointState_Unknown,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointState_Unknown } }),
                new EventType(
                    "POINT.FAULT.ST.UNKNOWN",
                    "IP",
                    Resource.EventTypeName_PointFaultedState_Unknown,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointFaultedState_Unknown } }),
                new EventType(
                    "POINT.FAULT.ST.NORMAL",
                    "IP",
                    Resource.EventTypeName_PointFaultedState_Normal,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointFaultedState_Normal } }),
                new EventType(
                    "POINT.FAULT.ST.BYPASSED",
                    "IP",
                    Resource.EventTypeName_PointFaultedState_Bypassed,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointFaultedState_Bypassed } }),
                new EventType(
                    "POINT.FAULT.ST.FAULTED",
                    "IP",
                    Resource.EventTypeName_PointFaultedState_Faulted,
                    transientTypes: new[] { "Transient" },
                    properties: new Dictionary<string, string> { { "AmsEventType.Format", Resource.EventTypeFormat_PointFaultedState_Faulted } })
            };
            // Returned as the array itself, typed as IEnumerable, so the constructor's foreach and
            // its ToDictionary call see the same instances; a sequence that created new objects on
            // each enumeration would lose the categories and properties added in the loop.
            return eventTypeList;
        }
    }
}
