/*
 * Restricts the bypass and unbypass commands offered for an intrusion point device. The rule acts
 * only on device contexts whose device type is in the points family. It disables every command
 * when the hosting panel is offline, disables both bypass commands when the point's configuration
 * forbids bypassing, and otherwise picks which bypass command to block from the point's faulted
 * state. Each helper iterator yields the commands to mark not allowed, not the ones to keep.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules
{
    internal class PointRule : ICommandRule
    {
        private readonly ILogger<PointRule> _logger;
        private readonly IContextStateProvider _contextStateProvider;
        private readonly IAcePanelPointService _acePanelPointService;

        public PointRule(
            ILogger<PointRule> logger,
            IContextStateProvider contextStateProvider,
            IAcePanelPointService acePanelPointService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _contextStateProvider = contextStateProvider ?? throw new ArgumentNullException(nameof(contextStateProvider));
            _acePanelPointService = acePanelPointService ?? throw new ArgumentNullException(nameof(acePanelPointService));
        }

        public Task ApplyAsync(CommandRuleContext context)
        {
            // Any other context type becomes null through the as cast and is ignored.
            return ApplyPointContextAsync(context as DeviceCommandRuleContext);
        }

        private async Task ApplyPointContextAsync(DeviceCommandRuleContext context)
        {
            if (context == null)
            {
                return;
            }

            if (context.DeviceType.DeviceFamily != DeviceTypeConstants.DeviceFamily_Points)
            {
                return;
            }

            // The parent device id is checked as the panel; an offline panel marks every command
            // in the context not allowed with a State reason, not only the bypass ones.
            var isPanelOffline = await _contextStateProvider.IsOfflineAsync(context.UserContext, context.Device.ParentDeviceId);
            if (isPanelOffline)
            {
                _logger.LogInformation("All commands for point {0} not valid: hosting panel {1} is offline", context.Device.Id, context.Device.ParentDeviceId);
                context.SetNotAllowed(ReasonType.State);
                return;
            }

            var point = await _acePanelPointService.GetAsync(context.Device.Id);

            // A null point does not compare equal to false, so an unknown point falls through to
            // the state check.
            if (point?.Bypassable == false)
            {
                _logger.LogInformation("Point {0} is not bypassable due to configuration", point.Id);
                foreach(var command in DisableAll(context))
                {
                    command.SetNotAllowed(ReasonType.Configuration);
                }
                return;
            }

            var pointFaultedState = await _contextStateProvider.GetStatesAsync(context.UserContext, context.Device.Id, "INTRUSION_POINT_FAULTED");

            var state = pointFaultedState.FirstOrDefault()?.Value;
            // Mapping from the first INTRUSION_POINT_FAULTED value: NORMAL or FAULTED blocks
            // unbypass, BYPASSED blocks bypass, and a missing or other value blocks both.
            foreach (var command in state switch
            {
                "NORMAL" => BypassEnabled(context),
                "BYPASSED" => UnBypassEnabled(context),
                "FAULTED" => BypassEnabled(context),
                _ => DisableAll(context)
            })
            {
                command.SetNotAllowed(ReasonType.State);
            }
        }

        /// <summary>
        /// Yields the unbypass commands, the ones blocked while bypass stays available.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CommandInfo> BypassEnabled(DeviceCommandRuleContext context)
        {
            foreach (var command in context.Commands)
            {
                if (command.CommandTypeId == "IPoint_UnBypass")
                {
                    yield return command;
                }
            }
        }

        /// <summary>
        /// Yields the bypass commands, the ones blocked while unbypass stays available.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CommandInfo> UnBypassEnabled(DeviceCommandRuleContext context)
        {
            foreach (var command in context.Commands)
            {
                if (command.CommandTypeId == "IPoint_Bypass")
                {
                    yield return command;
                }
            }
        }

        /// <summary>
        /// Yields both bypass and unbypass commands; other command types are left untouched.
        /// </summary>
        private System.Collections.Generic.IEnumerable<CommandInfo> DisableAll(DeviceCommandRuleContext context)
        {
            foreach (var command in context.Commands)
            {
                if (command.CommandTypeId == "IPoint_Bypass" || command.CommandTypeId == "IPoint_UnBypass")
                {
                    yield return command;
                }
            }
        }
    }
}
