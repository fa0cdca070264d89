/*
 * xUnit tests that send command execution and contextual command requests for domain "IP" to the
 * shared service. Where a command changes a point, the test polls the point's state with
 * EventuallyAsync until the change shows, because the reply comes before the state is updated. One
 * test builds a CommandService directly with a handler that throws, without the broker. The
 * contextual command tests check CanExecute, ReasonType and ReasonText for each refusal case:
 * device state, missing permission and configuration. The service is shared, so a bypass done in
 * one test is still in place for any later test that reads the same point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.Commands;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Properties;
using Ixdalin.Intrusion.Sdk.Integration.CommandHandlers;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Commands;
using Ixdalin.MessageBroker.Contracts.RequestResponse.ContextualCommands;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// Commands on devices and the contextual commands of devices and areas, through the broker.
    /// </summary>
    [Collection("service")]
    public class CommandTests
    {
        private readonly ServiceFixture _service;

        public CommandTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task A_command_on_a_point_runs_and_changes_its_state()
        {
            var response = await _service.RequestAsync<ICommandExecutionRequest, ICommandExecutionResponse>(new
            {
                DomainId = "IP", CommandTypeId = "IPoint_Bypass", DeviceId = "wh-point-1",
            });

            Assert.True(response.Success);
            // The reply may come before the state changes, so the test retries until
            // INTRUSION_POINT_FAULTED reads BYPASSED.
            await ServiceFixture.EventuallyAsync(async () => (await _service.StateAsync("wh-point-1", "INTRUSION_POINT_FAULTED")).Value == "BYPASSED");
        }

        [Fact]
        public async Task A_bulk_command_answers_for_each_device()
        {
            var response = await _service.RequestAsync<IBulkCommandExecutionRequest, IBulkCommandExecutionResponse>(new
            {
                DomainId = "IP", CommandTypeId = "IArea_Silence_Bell", DeviceIds = new[] { "wh-area-1", "no-such-area" },
            });

            // The tuples are compared in order, so the responses must follow the request's device
            // order. The existing area succeeds with code 0, and the unknown id gets 404.
            Assert.Equal(new[] { (true, 0), (false, 404) }, response.Responses.Select(x => (x.Success, x.ErrorCode)));
        }

        [Fact]
        public async Task A_command_type_that_no_handler_knows_is_not_found()
        {
            var response = await _service.RequestAsync<ICommandExecutionRequest, ICommandExecutionResponse>(new
            {
                DomainId = "IP", CommandTypeId = "IPoint_Explode", DeviceId = "wh-point-1",
            });

            // When no handler knows the command type, the service answers 404 with a message that
            // names the type.
            Assert.Equal((false, 404, "There is no command handler for command type IPoint_Explode"), (response.Success, response.ErrorCode, response.ErrorMessage));
        }

        [Fact]
        public async Task A_command_whose_handler_crashes_fails_with_its_error_and_is_not_called_not_found()
        {
            // No broker is involved here: the result comes only from how CommandService handles an
            // exception from its single handler.
            var commands = new CommandService(NullLogger<CommandService>.Instance, new[] { new CrashingHandler() });

            var result = await commands.ExecuteCommandAsync(new Models.CommandContext("IPoint_Bypass", "hq-point-1"));
            var bulkResults = await commands.ExecuteBulkCommandAsync(new BulkCommandContext("IPoint_Bypass", new[] { "hq-point-1" }));

            // The handler's exception message becomes ErrorMessage with code 500, unlike the 404
            // given when no handler exists. The bulk call gives one such result per device.
            Assert.Equal((false, 500, "panel lost"), (result.Success, result.ErrorCode, result.ErrorMessage));
            Assert.Equal(new[] { (false, 500, "panel lost") }, bulkResults.Select(x => (x.Success, x.ErrorCode, x.ErrorMessage)));
        }

        [Fact]
        public async Task A_bypassed_point_offers_only_unbypass()
        {
            // The commands are read before and after the bypass, so the two lists show how
            // CanExecute follows the point's state.
            var before = await DeviceCommandsAsync("hq-point-1", ServiceFixture.User("division-a"));
            await _service.RequestAsync<ICommandExecutionRequest, ICommandExecutionResponse>(new
            {
                DomainId = "IP", CommandTypeId = "IPoint_Bypass", DeviceId = "hq-point-1",
            });
            await ServiceFixture.EventuallyAsync(async () => (await _service.StateAsync("hq-point-1", "INTRUSION_POINT_FAULTED")).Value == "BYPASSED");
            var after = await DeviceCommandsAsync("hq-point-1", ServiceFixture.User("division-a"));

            Assert.Equal(new[] { ("IPoint_Bypass", true), ("IPoint_UnBypass", false) }, before.Select(x => (x.CommandTypeId, x.CanExecute)));
            Assert.Equal(new[] { ("IPoint_Bypass", false), ("IPoint_UnBypass", true) }, after.Select(x => (x.CommandTypeId, x.CanExecute)));
            // The ordering asserted above makes after[0] the IPoint_Bypass entry, which is now
            // refused because of the device state.
            Assert.Equal(Resource.ReasonType_NotValidForDeviceState, after[0].ReasonText);
        }

        [Fact]
        public async Task A_disarmed_ready_area_offers_arming_but_not_disarming()
        {
            var commands = (await _service.RequestAsync<IContextualAreaCommandsRequest, IContextualCommandsResponse>(new
            {
                DomainId = "IP", AreaId = "hq-area-2", UserContext = ServiceFixture.User("division-a"),
            })).ContextualCommands;

            Assert.True(commands.Single(x => x.CommandTypeId == "IArea_ArmDisarm_All_On_Delay").CanExecute);
            // The area is already disarmed, so disarming is refused with NotValidForDeviceState
            // while arming and sensor reset stay available.
            Assert.Equal(ReasonType.NotValidForDeviceState, commands.Single(x => x.CommandTypeId == "IArea_ArmDisarm_Disarm_Area").ReasonType);
            Assert.True(commands.Single(x => x.CommandTypeId == "IArea_Reset_Sensors").CanExecute);
        }

        [Fact]
        public async Task Without_the_intrusion_control_claim_every_command_is_refused()
        {
            // The user is built by hand with only the division-b grant set, and each command is
            // expected to be refused with NoPermission and its resource text.
            var commands = await DeviceCommandsAsync("wh-point-2", new UserContext { GrantedDivisions = { ["division-b"] = "division-b" } });

            Assert.All(commands, x => Assert.Equal((false, ReasonType.NoPermission, Resource.ReasonType_NoPermission), (x.CanExecute, x.ReasonType, x.ReasonText)));
        }

        [Fact]
        public async Task A_point_that_is_not_bypassable_is_refused_by_configuration()
        {
            var commands = await DeviceCommandsAsync("hq-point-2", ServiceFixture.User("division-a"));

            // Every command on this point is expected to be refused by its configuration, whatever
            // its state.
            Assert.All(commands, x => Assert.Equal((false, ReasonType.NotValidForConfiguration), (x.CanExecute, x.ReasonType)));
        }

        private async Task<System.Collections.Generic.IList<ContextualCommand>> DeviceCommandsAsync(string deviceId, UserContext user)
        {
            return (await _service.RequestAsync<IContextualDeviceCommandsRequest, IContextualCommandsResponse>(new
            {
                DomainId = "IP", DeviceId = deviceId, UserContext = user,
            })).ContextualCommands;
        }

        private class CrashingHandler : ICommandHandler
        {
            /// <summary>
            /// An expression-bodied throw in a method that is not async throws during the call
            /// itself instead of returning a faulted task, so CommandService meets the exception at
            /// the call.
            /// </summary>
            public Task<CommandHandlerResult> HandleCommandAsync(string commandTypeId, string deviceId) =>
                throw new InvalidOperationException("panel lost");

            public Task<IEnumerable<CommandHandlerResult>> HandleCommandAsync(string commandTypeId, IEnumerable<string> deviceIds) =>
                throw new InvalidOperationException("panel lost");
        }
    }
}
