/*
 * Watches panel sessions from outside the service while the credentials in its data file are
 * edited underneath it. It reads the states published to the state peers, the event lines the
 * peers write, and the service's own log. The first test uses the shared service. The second
 * starts a private one, because it removes and changes credentials and then stops the service.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// Panel sessions follow the credentials in ACE, and connected panels publish their states and events.
    /// </summary>
    [Collection("service")]
    public class PanelSessionTests
    {
        private const string Headquarters = "9f1c2a4e-0001-4c1e-9a55-000000000001";
        private const string Warehouse = "9f1c2a4e-0002-4c1e-9a55-000000000002";
        private readonly ServiceFixture _service;

        public PanelSessionTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task A_connected_panel_publishes_its_states_and_event_with_its_division()
        {
            // Polls until the ready state of one area has arrived. The later assertions then read
            // once and expect the other states of the same connection to be in place by then.
            await ServiceFixture.EventuallyAsync(async () => (await _service.StateAsync("hq-area-2", "INTRUSION_AREA_READY_TO_ARM")).Value == "READY");

            Assert.Equal(("ONLINE", "division-a"), await _service.StateAsync(Headquarters, "CONNECTION"));
            Assert.Equal(("NORMAL", "division-a"), await _service.StateAsync("hq-point-2", "INTRUSION_POINT_FAULTED"));
            Assert.Equal(("AREA_DISARMED", "division-a"), await _service.StateAsync("hq-area-1", "INTRUSION_AREA"));
            // The two spaces after "event" follow the peers' output format and must be matched
            // exactly.
            Assert.Contains($"event  IPANEL.ST.CON.ONLINE from {Headquarters} (division division-a)", _service.PeersOutput.ToString());
        }

        [Fact]
        public async Task Sessions_follow_the_credentials_and_stop_with_the_service()
        {
            // A private fixture, so that editing credentials and stopping the service leave the
            // shared instance untouched.
            var service = new ServiceFixture();
            await service.InitializeAsync();
            try
            {
                async Task<string> Connection(string panelId) => (await service.StateAsync(panelId, "CONNECTION")).Value;
                JsonNode warehouseCredential = null;

                // Keeps a copy of the last credential, the warehouse one at index 1, so it can be
                // added back later. DeepClone is needed because a JsonNode that still has a parent
                // cannot be added to another array.
                service.ChangeData(x => warehouseCredential = x["credentials"].AsArray().Last().DeepClone());
                service.ChangeData(x => x["credentials"].AsArray().RemoveAt(1));
                // Removing the credential should end the warehouse session, so its connection
                // state turns OFFLINE.
                await ServiceFixture.EventuallyAsync(async () => await Connection(Warehouse) == "OFFLINE");

                service.ChangeData(x => x["credentials"].AsArray().Add(warehouseCredential));
                await ServiceFixture.EventuallyAsync(async () => await Connection(Warehouse) == "ONLINE");

                // Changing the first credential's pass code makes the service find its session out
                // of date. The log line and the OFFLINE event show the session was restarted, and
                // ONLINE shows it came back.
                service.ChangeData(x => x["credentials"][0]["passCode"] = "changed-passcode");
                await ServiceFixture.EventuallyAsync(() => Task.FromResult(
                    service.Log.Any(x => x != null && x.Contains($"Found session with updated credentials for panel {Headquarters}"))));
                await ServiceFixture.EventuallyAsync(async () => await Connection(Headquarters) == "ONLINE");
                Assert.Contains($"event  IPANEL.ST.CON.OFFLINE from {Headquarters}", service.PeersOutput.ToString());
            }
            finally
            {
                await service.DisposeAsync();
            }

            // Read after DisposeAsync, whose SIGTERM lets the service shut down and log the stop
            // before it exits.
            Assert.Contains(service.Log, x => x != null && x.Contains("Control panel sessions stopped."));
        }
    }
}
