/*
 * Tests endpoint validation requests sent over the bus against three targets: the fixture's HTTP
 * API, a one-shot local listener, and a port nobody listens on. It then tests the periodic sync
 * that writes panel state into the data file, and PanelStateService called directly. Validation
 * answers with HTTP-like codes: 200 when the endpoint is reachable with good credentials, 401 when
 * credentials are rejected, 404 when nothing listens, and 500 for other failures. The first two
 * tests use the shared service, and the sync test starts its own with the endpoint set before
 * start.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Ixdalin.Ace.Core.Extensions;
using Ixdalin.Intrusion.Api.Application.Services.PanelState;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// The RPS-API endpoint, its validation, and the periodic synchronization.
    /// </summary>
    [Collection("service")]
    public class RpsTests
    {
        /// <summary>
        /// A Guid, since PanelStateService takes panel ids as Guids.
        /// </summary>
        private static readonly Guid Headquarters = Guid.Parse("9f1c2a4e-0001-4c1e-9a55-000000000001");
        private readonly ServiceFixture _service;

        public RpsTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task Endpoint_validation_tells_good_and_wrong_credentials_and_unreachable_addresses()
        {
            Assert.Equal(200, (await ValidateAsync(_service.RpsAddress, ServiceFixture.RpsPassword)).ErrorCode);
            Assert.Equal(401, (await ValidateAsync(_service.RpsAddress, "wrong")).ErrorCode);
            // FreePort hands back a port that was just released, so nothing answers there and
            // validation reports 404.
            Assert.Equal(404, (await ValidateAsync($"http://127.0.0.1:{ServiceFixture.FreePort()}/", ServiceFixture.RpsPassword)).ErrorCode);
        }

        [Fact]
        public async Task Endpoint_validation_takes_bad_request_as_reachable_and_other_failures_as_500()
        {
            using var listener = new HttpListener();
            var address = $"http://127.0.0.1:{ServiceFixture.FreePort()}/";
            listener.Prefixes.Add(address);
            listener.Start();
            // Answers exactly one request with status 400 and closes it. Awaiting this task
            // afterwards confirms the validation request really reached the listener.
            var answer = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = 400;
                context.Response.Close();
            });

            var badRequest = await ValidateAsync(address, ServiceFixture.RpsPassword);
            await answer;
            // An unknown path under the real API fails in a way that is neither 400 nor 401, and
            // is reported as 500.
            var notFound = await ValidateAsync(_service.RpsAddress + "elsewhere/", ServiceFixture.RpsPassword);

            // A 400 still proves the endpoint is reachable, so it counts as success.
            Assert.Equal(200, badRequest.ErrorCode);
            Assert.Equal(500, notFound.ErrorCode);
        }

        [Fact]
        public async Task Synchronization_uses_the_endpoint_of_first_use_then_the_updated_one()
        {
            // RpsEndpointConfigured makes the fixture publish the endpoint before the process
            // starts, so syncing can begin on first use.
            var service = new ServiceFixture { RpsEndpointConfigured = true };
            await service.InitializeAsync();
            try
            {
                // Reads the first panel's state straight from the data file the service writes to.
                string SyncState() => (string)JsonNode.Parse(System.IO.File.ReadAllText(service.DataFile))["panels"][0]["state"];

                await ServiceFixture.EventuallyAsync(() => Task.FromResult(SyncState() == "INSYNC"));

                // A wrong password makes the next sync fail at the token request, which the peers
                // log as a 401.
                await service.SetRpsEndpointAsync(service.RpsAddress, "changed-password");
                await ServiceFixture.EventuallyAsync(() => Task.FromResult(service.PeersOutput.ToString().Contains("POST /connect/token -> 401")));

                // An empty address and password leave the service without a backend. It then
                // clears the panel state and logs that the backend is unavailable.
                await service.SetRpsEndpointAsync(string.Empty, string.Empty);
                await ServiceFixture.EventuallyAsync(() => Task.FromResult(SyncState() == null));
                Assert.Contains(service.Log, x => x != null && x.Contains("RPS-API backend is not available"));
            }
            finally
            {
                await service.DisposeAsync();
            }
        }

        [Fact]
        public async Task Panel_state_is_written_once_per_change_and_only_for_panels_in_ace()
        {
            using var data = new AceData();
            var panelStates = data.Resolve<PanelStateService>();

            // The first write sets INSYNC. The file content is captured so that repeating the same
            // state can be checked for writing nothing.
            await panelStates.SetPanelStateAsync(Headquarters, PanelStates.InSync);
            var written = data.Read().ToJsonString();
            await panelStates.SetPanelStateAsync(Headquarters, PanelStates.InSync);
            // An id that is not in the data must add nothing to the file.
            await panelStates.SetPanelStateAsync(Guid.NewGuid(), PanelStates.Pending);

            Assert.Equal("INSYNC", (string)data.Read()["panels"][0]["state"]);
            Assert.Equal(written, data.Read().ToJsonString());
            Assert.Equal(PanelStates.InSync, await panelStates.GetPanelStateAsync(Headquarters));
        }

        [Fact]
        public async Task Panel_state_that_failed_to_reach_ace_is_written_when_set_again()
        {
            using var data = new AceData();
            var panelStates = data.Resolve<PanelStateService>();
            var original = data.Read();

            // Disposing early removes the file, so the next write fails with
            // FileNotFoundException.
            data.Dispose();
            await Assert.ThrowsAsync<FileNotFoundException>(() => panelStates.SetPanelStateAsync(Headquarters, PanelStates.InSync));
            data.Write(original);
            // After the file is restored from the saved content, setting the same state again does
            // write it. So the failed write was not recorded as done.
            await panelStates.SetPanelStateAsync(Headquarters, PanelStates.InSync);

            Assert.Equal("INSYNC", (string)data.Read()["panels"][0]["state"]);
        }

        /// <summary>
        /// User name and password are sent encrypted with Crypt, and the address in plain text.
        /// </summary>
        private Task<IRpsApiEndpointValidationResponse> ValidateAsync(string address, string password) =>
            _service.RequestAsync<IRpsApiEndpointValidationRequest, IRpsApiEndpointValidationResponse>(new
            {
                EndpointAddress = address, UserName = ServiceFixture.RpsUser.Crypt(), Password = password.Crypt(),
            });
    }
}
