/*
 * Runs PanelRule, PointRule and AreaRule against contexts built by hand. The states they depend on
 * are published to the state service over the shared fixture's bus and read back by a
 * ContextStateProvider. Each entity gets a fresh id from NewId, so states left by other tests or
 * runs cannot match. An id that was never published stands for an offline panel or an entity with
 * no state. ApplyAsync fills the context's command list with allowed commands first, then lets the
 * rule mark which of them may execute and the reason for those that may not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using Ixdalin.Intrusion.Api.Application.Services.CommandTypes;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Application.Services.Publishers;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using MassTransit;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// The branches of the contextual command rules, on states held by the AMS state service.
    /// </summary>
    [Collection("service")]
    public class RuleTests
    {
        /// <summary>
        /// Static, so every test looks up command types through one provider. It needs only a
        /// logger, given as a null logger.
        /// </summary>
        private static readonly CommandTypeProvider CommandTypes = new CommandTypeProvider(NullLogger<CommandTypeProvider>.Instance);
        private readonly ServiceFixture _service;

        public RuleTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task Panel_rule_refuses_the_commands_of_an_offline_panel()
        {
            var online = NewId("panel");
            await PublishAsync(online, ("CONNECTION", "ONLINE"));

            // The offline panel is just a new id with no CONNECTION state published.
            var offlineCommands = await ApplyAsync<PanelRule>(Device(NewId("panel"), "IPanel_B5512"), "IPanel_SyncTime");
            var onlineCommands = await ApplyAsync<PanelRule>(Device(online, "IPanel_B5512"), "IPanel_SyncTime");

            Assert.Equal((false, ReasonType.NotValidForDeviceState), (offlineCommands[0].CanExecute, offlineCommands[0].ReasonType));
            Assert.True(onlineCommands[0].CanExecute);
        }

        [Fact]
        public async Task Point_rule_refuses_bypassing_on_an_offline_panel_or_without_a_faulted_state()
        {
            var panel = NewId("panel");
            await PublishAsync(panel, ("CONNECTION", "ONLINE"));
            var faulted = NewId("point");
            await PublishAsync(faulted, ("INTRUSION_POINT_FAULTED", "FAULTED"));

            // Three cases: a point under a panel with no state, a point with no state under an
            // online panel, and a faulted point under an online panel.
            var offlinePanel = await ApplyAsync<PointRule>(Device(NewId("point"), "IPoint_Fire", NewId("panel")), "IPoint_Bypass", "IPoint_UnBypass");
            var noState = await ApplyAsync<PointRule>(Device(NewId("point"), "IPoint_Fire", panel), "IPoint_Bypass", "IPoint_UnBypass");
            var faultedState = await ApplyAsync<PointRule>(Device(faulted, "IPoint_Fire", panel), "IPoint_Bypass", "IPoint_UnBypass");

            Assert.All(offlinePanel.Concat(noState), x => Assert.Equal((false, ReasonType.NotValidForDeviceState), (x.CanExecute, x.ReasonType)));
            // Commands come back in the order given, so the faulted point may bypass but not
            // unbypass.
            Assert.Equal(new[] { true, false }, faultedState.Select(x => x.CanExecute));
        }

        [Fact]
        public async Task Area_rule_follows_the_panel_connection_and_the_armed_and_ready_states()
        {
            var panel = NewId("panel");
            await PublishAsync(panel, ("CONNECTION", "ONLINE"));
            var armed = NewId("area");
            // This area is armed and ready. The next one is disarmed and not ready.
            await PublishAsync(armed, ("INTRUSION_AREA", "ALL_ON_INSTANT_ARMED"), ("INTRUSION_AREA_READY_TO_ARM", "READY"));
            var notReady = NewId("area");
            await PublishAsync(notReady, ("INTRUSION_AREA", "AREA_DISARMED"), ("INTRUSION_AREA_READY_TO_ARM", "NOT_READY"));
            var commands = new[] { "IArea_ArmDisarm_All_On_Instant", "IArea_ArmDisarm_Disarm_Area", "IArea_Reset_Sensors" };

            var offline = await ApplyAsync<AreaRule>(Area(NewId("area"), NewId("panel")), commands);
            var armedArea = await ApplyAsync<AreaRule>(Area(armed, panel), commands);
            var notReadyArea = await ApplyAsync<AreaRule>(Area(notReady, panel), commands);

            Assert.All(offline, x => Assert.Equal((false, ReasonType.NotValidForDeviceState), (x.CanExecute, x.ReasonType)));
            // The armed area may be disarmed and have its sensors reset, but not be armed again.
            Assert.Equal(new[] { false, true, true }, armedArea.Select(x => x.CanExecute));
            // The disarmed area that is not ready may only have its sensors reset.
            Assert.Equal(new[] { false, false, true }, notReadyArea.Select(x => x.CanExecute));
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, for example "panel-" followed by 32
        /// digits.
        /// </summary>
        private static string NewId(string kind) => $"{kind}-{Guid.NewGuid():N}";

        /// <summary>
        /// The id is passed twice to the device, in the domain "IP". The command list starts empty
        /// and is filled by ApplyAsync.
        /// </summary>
        private static DeviceCommandRuleContext Device(string id, string deviceTypeId, string parentDeviceId = null) =>
            new DeviceCommandRuleContext(ServiceFixture.User("division-a"), new Models.Device(id, "IP", id, null, deviceTypeId, parentDeviceId),
                new DeviceTypeProvider(NullLogger<DeviceTypeProvider>.Instance).GetDeviceType(deviceTypeId), new List<CommandInfo>());

        /// <summary>
        /// panelId is the last argument of the area, and is what an offline case replaces with an
        /// unpublished id.
        /// </summary>
        private static AreaCommandRuleContext Area(string id, string panelId) =>
            new AreaCommandRuleContext(ServiceFixture.User("division-a"), new Models.Area(id, "IP", id, null, "IArea", null, panelId),
                new AreaTypeProvider(NullLogger<AreaTypeProvider>.Instance).GetAreaType("IArea"), new List<CommandInfo>());

        private async Task PublishAsync(string entityId, params (string Type, string Value)[] states)
        {
            await new StatePublisher(NullLogger<StatePublisher>.Instance, _service.Bus)
                .PublishAsync(new StateChangedEvent(entityId, "division-a", states.ToDictionary(x => x.Type, x => x.Value)));
            // Polls until the last state type published can be read back, so the rule will see the
            // states. states[^1] is the final tuple of the list.
            await ServiceFixture.EventuallyAsync(async () => (await _service.StateAsync(entityId, states[^1].Type)).Value != null);
        }

        /// <summary>
        /// Applies the rule, as the contextual command services do, to the commands given, all allowed before.
        /// </summary>
        private async Task<List<CommandInfo>> ApplyAsync<TRule>(CommandRuleContext context, params string[] commandTypeIds)
            where TRule : ICommandRule
        {
            // The cast holds because Device and Area build each context with a List, which the
            // rule then changes in place.
            var commands = (List<CommandInfo>)context.Commands;
            foreach (var commandTypeId in commandTypeIds)
            {
                // Every command starts out allowed, as the contextual command services hand them
                // to the rule.
                commands.Add(new CommandInfo(await CommandTypes.GetCommandTypeAsync(commandTypeId)));
            }

            using var data = new AceData();
            // A state provider over the fixture's bus, given to Resolve so the rule reads the
            // states published above.
            var states = new ContextStateProvider(NullLogger<ContextStateProvider>.Instance, _service.Bus.CreateRequestClient<IStatesRequest>());
            await data.Resolve<TRule>(states).ApplyAsync(context);
            // The same list the rule has just marked.
            return commands;
        }
    }
}
