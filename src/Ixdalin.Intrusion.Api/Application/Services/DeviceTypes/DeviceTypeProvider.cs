/*
 * Holds a fixed, in-memory catalogue of device types and answers lookups by identifier. The
 * constructor takes the entries from BuildDeviceTypes, rejects any whose identifier or domain is
 * too long, appends the state, event and command type identifiers shared by each device family,
 * and only then indexes them by Id. After construction the catalogue is only read: GetDeviceType
 * returns one entry or null, and GetDeviceTypes returns a list of all entries.
 */
namespace Ixdalin.Intrusion.Api.Application.Services.DeviceTypes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ixdalin.Intrusion.Api.Models;
    using Ixdalin.Intrusion.Api.Properties;

    using Microsoft.Extensions.Logging;

    #endregion Using Directives

    internal class DeviceTypeProvider : IDeviceTypeProvider
    {
        /// <summary>
        /// Keyed by DeviceType.Id with the default case-sensitive string comparer; filled once in
        /// the constructor and not changed afterwards.
        /// </summary>
        private readonly Dictionary<string, DeviceType> _deviceTypes;
        private readonly ILogger<DeviceTypeProvider> _logger;

        /// <summary>
        /// All validation and family customization happen here, so a bad entry makes construction
        /// itself throw.
        /// </summary>
        public DeviceTypeProvider(ILogger<DeviceTypeProvider> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // BuildDeviceTypes creates new DeviceType objects on every call, so the appends below
            // happen once per object and do not pile up across provider instances.
            var deviceTypes = BuildDeviceTypes();

            // Validate identifier length
            foreach (var deviceType in deviceTypes)
            {
                // Limits are 50 characters for the identifier and 8 for the domain; every built-in
                // entry uses the two-character domain "IP".
                if (deviceType.Id.Length > 50)
                {
                    // The first offending entry aborts the constructor, and later entries are not
                    // checked.
                    throw new Exception("Max. device type identifier length exceeded");
                }

                if (deviceType.DomainId.Length > 8)
                {
                    throw new Exception("Max. domain length exceeded");
                }

                // Apply common device family customizations
                if (deviceType.DeviceFamily == DeviceTypeConstants.DeviceFamily_Panels)
                {
                    // Panels gain four state types, thirteen event types and one command type,
                    // appended after any identifiers the entry already holds.
                    deviceType.StateTypeIds.AddRange(new[] { "CONNECTION", "POWER_BAT", "POWER_AC", "EVENTLOG" });
                    deviceType.EventTypeIds.AddRange(new[] { "IPANEL.ST.CON.ONLINE", "IPANEL.ST.CON.OFFLINE", "IPANEL.ST.EVENTLOG.OK", "IPANEL.ST.EVENTLOG.ALERT", "IPANEL.ST.EVENTLOG.UNKNOWN", "IPANEL.ST.EVENTLOG.OVERFLOW", "IPANEL.ST.PWR.OK", "IPANEL.ST.PWR.ALERT", "IPANEL.ST.PWR.UNKNOWN", "IPANEL.ST.BAT.OK", "IPANEL.ST.BAT.ALERT", "IPANEL.ST.BAT.MISSING", "IPANEL.ST.BAT.UNKNOWN" });
                    deviceType.CommandTypeIds.AddRange(new[] { "IPanel_SyncTime" });
                }
                else if (deviceType.DeviceFamily == DeviceTypeConstants.DeviceFamily_Points)
                {
                    // Points gain nine event types, two command types and two state types; entries
                    // of any other family keep their lists as built.
                    deviceType.EventTypeIds.AddRange(new[] { "POINT.FAULT.ST.NORMAL", "POINT.FAULT.ST.FAULTED", "POINT.FAULT.ST.BYPASSED", "POINT.FAULT.ST.UNKNOWN", "POINT.ST.NORMAL", "POINT.ST.SHORT", "POINT.ST.OPEN", "POINT.ST.MISSING", "POINT.ST.UNKNOWN" });
                    deviceType.CommandTypeIds.AddRange(new[] { "IPoint_Bypass", "IPoint_UnBypass" });
                    deviceType.StateTypeIds.AddRange(new[] { "INTRUSION_POINT", "INTRUSION_POINT_FAULTED" });
                }
            }

            // ToDictionary throws ArgumentException if two entries share an Id, so identifiers in
            // BuildDeviceTypes must stay unique.
            _deviceTypes = deviceTypes.ToDictionary(x => x.Id);
        }

        /// <summary>
        /// An empty identifier is rejected with ArgumentNullException just like null; an unknown
        /// identifier returns null instead of throwing, so callers must check the result.
        /// </summary>
        public DeviceType GetDeviceType(string deviceTypeId)
        {
            if (string.IsNullOrEmpty(deviceTypeId))
            {
                throw new ArgumentNullException(nameof(deviceTypeId));
            }

            _logger.LogDebug("Received request for device type: {0}", deviceTypeId);
            return _deviceTypes.TryGetValue(deviceTypeId, out var deviceType) ? deviceType : null;
        }

        public IReadOnlyList<DeviceType> GetDeviceTypes()
        {
            _logger.LogDebug("Received request for devices types");
            // Copies the values into a new list on each call and wraps it read-only, so callers
            // cannot add or remove catalogue entries through it.
            return _deviceTypes.Values.ToList().AsReadOnly();
        }

        /// <summary>
        /// Sixteen entries: six in the panels family and ten in the points family, all with display
        /// names from Resource and null for the fourth constructor argument.
        /// </summary>
        private static IEnumerable<DeviceType> BuildDeviceTypes() =>
            new[] {
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B9512G, "IP", Resource.DeviceTypeName_B9512G, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B8512G, "IP", Resource.DeviceTypeName_B8512G, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B6512, "IP", Resource.DeviceTypeName_B6512, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B5512, "IP", Resource.DeviceTypeName_B5512, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B4512, "IP", Resource.DeviceTypeName_B4512, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Panel_B3512, "IP", Resource.DeviceTypeName_B3512, null, DeviceTypeConstants.DeviceFamily_Panels),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_AuxPowerSupplyACSupervision, "IP", Resource.DeviceTypeName_Point_AuxPowerSupplyACSupervision, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_Fire, "IP", Resource.DeviceTypeName_Point_Fire, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_GasPoint, "IP", Resource.DeviceTypeName_Point_GasPoint, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_InteriorArmedAndDisarmedResponse, "IP", Resource.DeviceTypeName_Point_InteriorArmedAndDisarmedResponse, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_InteriorFollowerArmedAndDisarmedResponse, "IP", Resource.DeviceTypeName_Point_InteriorFollowerArmedAndDisarmedResponse, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_PerimeterArmedAndDisarmedResponse, "IP", Resource.DeviceTypeName_Point_PerimeterArmedAndDisarmedResponse, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_KeySwitchMaintained, "IP", Resource.DeviceTypeName_Point_KeySwitchMaintained, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_KeySwitchMomentary, "IP", Resource.DeviceTypeName_Point_KeySwitchMomentary, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_OpenClosePoint, "IP", Resource.DeviceTypeName_Point_OpenClosePoint, null, DeviceTypeConstants.DeviceFamily_Points),
                new DeviceType(DeviceTypeConstants.DeviceTypeId_Point_TwentyFourHourArmedResponse, "IP", Resource.DeviceTypeName_Point_TwentyFourHourArmedResponse, null, DeviceTypeConstants.DeviceFamily_Points),
            };
    }
}
