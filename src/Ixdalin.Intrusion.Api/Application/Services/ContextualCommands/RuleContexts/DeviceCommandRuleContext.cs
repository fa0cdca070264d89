/*
 * Adds the device and its device type to the user and commands held by the shared rule context, so
 * rules such as the point rule can check the device family and the parent device.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Device = Ixdalin.Intrusion.Api.Models.Device;
using DeviceType = Ixdalin.Intrusion.Api.Models.DeviceType;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts
{
    public class DeviceCommandRuleContext : CommandRuleContext
    {
        public DeviceCommandRuleContext(UserContext userContext,
            Device device,
            DeviceType deviceType,
            IEnumerable<Models.ContextualCommands.CommandInfo> commands)
            : base(userContext, commands)
        {
            // A null device or device type throws at construction.
            Device = device ?? throw new ArgumentNullException(nameof(device));
            DeviceType = deviceType ?? throw new ArgumentNullException(nameof(deviceType));
        }

        public Device Device { get; }
        public DeviceType DeviceType { get; }
    }
}
