using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules
{
    internal class AreaRule : ICommandRule
    {
        private readonly ILogger<AreaRule> _logger;
        private readonly IContextStateProvider _contextStateProvider;
        /// <summary>
        /// These ids must match the command type ids exactly. Commands outside both sets are never
        /// touched by the state logic.
        /// </summary>
        private readonly HashSet<string> _armingCommands = new HashSet<string>()
        {
            "IArea_ArmDisarm_All_On_Instant",
            "IArea_ArmDisarm_All_On_Delay",
            "IArea_ArmDisarm_Part_On_Instant",
            "IArea_ArmDisarm_Part_On_Delay"
        };

        private readonly HashSet<string> _disarmingCommands = new HashSet<string>()
        {
            "IArea_ArmDisarm_Disarm_Area",
        };

        /// <summary>
        /// Compared exactly, case included, against the value of the INTRUSION_AREA state.
        /// </summary>
        private readonly HashSet<string> _armedStates = new HashSet<string>()
        {
            "ALL_ON_ENTRY_DELAY",
            "ALL_ON_EXIT_DELAY",
            "ALL_ON_INSTANT_ARMED",
            "AREA_ON",
            "PART_ON_DELAY",
            "PART_ON_ENTRY_DELAY",
            "PART_ON_EXIT_DELAY",
            "PART_ON_INSTANT"
        };

        public AreaRule(ILogger<AreaRule> logger, IContextStateProvider contextStateProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _contextStateProvider = contextStateProvider ?? throw new ArgumentNullException(nameof(contextStateProvider));
        }

        public Task ApplyAsync(CommandRuleContext context)
        {
            // Any other context type becomes null, and then the rule does nothing.
            return ApplyAreaContextAsync(context as AreaCommandRuleContext);
        }

        private async Task ApplyAreaContextAsync(AreaCommandRuleContext context)
        {
            if (context is null)
                return;

            // Only modify the command state for area family devices. Area 0 handled by panel rule.
            if (context.AreaType.AreaFamily != AreaTypeConstants.AreaFamily_IAreas)
                return;

            // Panel offline state overrides execution state.
            if (await _contextStateProvider.IsOfflineAsync(context.UserContext, context.Area.ParentDeviceId))
            {
                _logger.LogInformation("All commands for area {0} not valid: parent panel {1} is offline", context.Area.Id, context.Area.ParentDeviceId);
                // Disables every command of the area, not only arming and disarming, and skips the
                // state lookup.
                context.SetNotAllowed(ReasonType.InconsistentState);
                return;
            }

            // Get the current states
            var states = await _contextStateProvider.GetStatesAsync(context.UserContext, context.Area.Id);

            var readyState = states.FirstOrDefault(x => x.TypeId == "INTRUSION_AREA_READY_TO_ARM");
            // A missing ready state counts as not ready, which blocks arming.
            var ready = readyState?.Value == "READY";
            var areaState = states.FirstOrDefault(x => x.TypeId == "INTRUSION_AREA");
            // A missing area state counts as not armed.
            var areaArmed = areaState != null && _armedStates.Contains(areaState.Value);

            // Apply state-based behaviors
            var commands = context.Commands.Where(cmd => _armingCommands.Contains(cmd.CommandTypeId) || _disarmingCommands.Contains(cmd.CommandTypeId));

            foreach (var command in commands)
            {
                // An armed state takes precedence over the ready flag. For example, an armed area
                // that is NOT_READY still allows disarm and blocks arming. This branch also calls
                // SetAllowed, so where this rule runs among the others affects the final result.
                if (areaArmed)
                {
                    // Disallow arming when the area is armed.
                    if (_armingCommands.Contains(command.CommandTypeId))
                        command.SetNotAllowed(ReasonType.InconsistentState);

                    // Allow disarm if the area is armed by state
                    if (_disarmingCommands.Contains(command.CommandTypeId))
                        command.SetAllowed();
                }
                else if (!areaArmed && ready)
                {
                    // Allow arming when the area is not armed by state and ready by state.
                    if (_armingCommands.Contains(command.CommandTypeId))
                        command.SetAllowed();

                    // Disallow disarming when the area is disarmed by state
                    if (_disarmingCommands.Contains(command.CommandTypeId))
                        command.SetNotAllowed(ReasonType.InconsistentState);
                }
                else
                {
                    // For all other state combinations of Ready and not Ready, disallow arming and disarming.
                    // States:
                    //  READY in some armed mode
                    //  READY in the 'Not Ready' state
                    //  NOT_READY in any state
                    command.SetNotAllowed(ReasonType.InconsistentState);
                }
            }
        }
    }
}
