/*
 * For a device rule context whose device type is in the panel family, marks the context not
 * allowed with an inconsistent-state reason when the state provider reports that panel offline.
 * Any other context passes through unchanged.
 */
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules
{
    internal class PanelRule : ICommandRule
    {
        private readonly ILogger<PanelRule> _logger;
        private readonly ContextualCommands.RuleHelpers.IContextStateProvider _contextStateProvider;

        public PanelRule(ILogger<PanelRule> logger, ContextualCommands.RuleHelpers.IContextStateProvider contextStateProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _contextStateProvider = contextStateProvider ?? throw new ArgumentNullException(nameof(contextStateProvider));
        }

        public Task ApplyAsync(CommandRuleContext context)
        {
            // The as cast yields null for any context that isn't a DeviceCommandRuleContext, such
            // as an area context, and the null check below then makes the rule do nothing.
            return ApplyDeviceAsync(context as DeviceCommandRuleContext);
        }

        private async Task ApplyDeviceAsync(DeviceCommandRuleContext context)
        {
            if (context != null && context.DeviceType.DeviceFamily == DeviceTypeConstants.DeviceFamily_Panels)
            {
                // An online panel leaves command states as earlier rules set them.
                if (await _contextStateProvider.IsOfflineAsync(context.UserContext, context.Device.Id))
                {
                    context.SetNotAllowed(ReasonType.InconsistentState);
                }
            }
        }
    }
}
