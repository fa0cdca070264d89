/*
 * Holds string ids for intrusion device families and device types, split into panel types and
 * point types, each group sharing a common prefix.
 */
namespace Ixdalin.Intrusion.Api.Application.Services.DeviceTypes
{
    internal static class DeviceTypeConstants
    {
        // DeviceType Prefixes
        public const string DeviceTypePrefix = "IPanel_";
        /// <summary>
        /// Both prefixes are separate literals; the type ids below repeat them as text rather than
        /// concatenating, so changing a prefix does not change any id.
        /// </summary>
        public const string PointDeviceTypePrefix = "IPoint_";

        // Device Families
        public const string DeviceFamily_Panels = "DeviceFamilies.IPanels";
        /// <summary>
        /// Family names use a dotted form, unlike the underscore-prefixed type ids.
        /// </summary>
        public const string DeviceFamily_Points = "DeviceFamilies.IPoints";

        // Device Type Ids
        public const string DeviceTypeId_Panel_B9512G = "IPanel_B9512G";
        /// <summary>
        /// Panel ids are DeviceTypePrefix followed by a model code, e.g. "IPanel_" plus "B8512G"
        /// gives this value.
        /// </summary>
        public const string DeviceTypeId_Panel_B8512G = "IPanel_B8512G";
        public const string DeviceTypeId_Panel_B6512 = "IPanel_B6512";
        public const string DeviceTypeId_Panel_B5512 = "IPanel_B5512";
        public const string DeviceTypeId_Panel_B4512 = "IPanel_B4512";
        public const string DeviceTypeId_Panel_B3512 = "IPanel_B3512";

        /// <summary>
        /// Point ids are PointDeviceTypePrefix followed by a response or function name; ten such
        /// ids are defined.
        /// </summary>
        public const string DeviceTypeId_Point_AuxPowerSupplyACSupervision = "IPoint_AuxPowerSupplyACSupervision";
        public const string DeviceTypeId_Point_Fire = "IPoint_Fire";
        public const string DeviceTypeId_Point_GasPoint = "IPoint_GasPoint";
        public const string DeviceTypeId_Point_InteriorArmedAndDisarmedResponse = "IPoint_InteriorArmedAndDisarmedResponse";
        public const string DeviceTypeId_Point_InteriorFollowerArmedAndDisarmedResponse = "IPoint_InteriorFollowerArmedAndDisarmedResponse";
        public const string DeviceTypeId_Point_KeySwitchMaintained = "IPoint_KeySwitchMaintained";
        public const string DeviceTypeId_Point_KeySwitchMomentary = "IPoint_KeySwitchMomentary";
        public const string DeviceTypeId_Point_OpenClosePoint = "IPoint_OpenClosePoint";
        public const string DeviceTypeId_Point_PerimeterArmedAndDisarmedResponse = "IPoint_PerimeterArmedAndDisarmedResponse";
        public const string DeviceTypeId_Point_TwentyFourHourArmedResponse = "IPoint_TwentyFourHourArmedResponse";
    }
}
