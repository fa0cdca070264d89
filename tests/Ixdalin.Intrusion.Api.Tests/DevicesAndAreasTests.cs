/*
 * Checks device and area queries sent over the bus to the shared running service, and the device
 * provider and panel credential service resolved directly from a data object. The queries cover
 * paging, filtering by the user's granted divisions, the panel-then-point fallback of a device
 * filter, and the failure on a panel type with no product id. The bus tests read the sample data
 * the fixture's service was started with, so their expected ids follow that sample. The direct
 * tests build a data object of their own, some with an edit to the JSON passed to its constructor.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.Devices;
using Ixdalin.Intrusion.Api.Application.Services.Panels;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Areas;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Devices;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// Devices and areas of the user's divisions from the ACE database, and the rules they rest on.
    /// </summary>
    [Collection("service")]
    public class DevicesAndAreasTests
    {
        /// <summary>
        /// Id of the division-a panel. It comes back as the first device, and as the parent device
        /// of that division's points and areas.
        /// </summary>
        private const string Headquarters = "9f1c2a4e-0001-4c1e-9a55-000000000001";
        private readonly ServiceFixture _service;

        /// <summary>
        /// xUnit passes in the one instance shared by every test class in the "service" collection.
        /// </summary>
        public DevicesAndAreasTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task Devices_of_the_users_division_come_page_by_page()
        {
            // With a limit of 2, the first page holds the panel and its first point. The cursor it
            // returns is sent back so the next request continues after those two.
            var first = await _service.RequestAsync<IDevicesRequest, IDevicesResponse>(new
            {
                DomainId = "IP", UserContext = ServiceFixture.User("division-a"), PagingRequest = new { Limit = 2 },
            });
            var second = await _service.RequestAsync<IDevicesRequest, IDevicesResponse>(new
            {
                DomainId = "IP", UserContext = ServiceFixture.User("division-a"), PagingRequest = new { Limit = 2, first.PagingResponse.Cursor },
            });

            Assert.Equal(new[] { Headquarters, "hq-point-1" }, first.Devices.Select(x => x.Id));
            Assert.Equal("IPanel_B9512G", first.Devices[0].DeviceTypeId);
            Assert.Equal(new[] { "hq-point-2", "hq-point-3" }, second.Devices.Select(x => x.Id));
            // The points on the second page all name the panel as their parent device.
            Assert.All(second.Devices, x => Assert.Equal(Headquarters, x.ParentDeviceId));
        }

        [Fact]
        public async Task Areas_of_the_users_division_and_by_id()
        {
            // Without an AreaId, every area in the user's divisions is listed. With one, the
            // single matching area comes back.
            var all = await _service.RequestAsync<IAreasRequest, IAreasResponse>(new { DomainId = "IP", UserContext = ServiceFixture.User("division-a") });
            // Both divisions are granted here, because the division-a listing above does not
            // contain wh-area-1.
            var byId = await _service.RequestAsync<IAreasRequest, IAreasResponse>(new
            {
                DomainId = "IP", UserContext = ServiceFixture.User("division-a", "division-b"), AreaId = "wh-area-1",
            });

            Assert.Equal(new[] { "hq-area-1", "hq-area-2" }, all.Areas.Select(x => x.Id));
            // Each area is of the IArea type and hangs under the panel, compared as one tuple.
            Assert.All(all.Areas, x => Assert.Equal(("IArea", Headquarters), (x.AreaTypeId, x.ParentDeviceId)));
            Assert.Equal("Warehouse Hall", byId.Areas.Single().Name);
        }

        [Fact]
        public async Task A_filter_that_matches_panels_gives_the_panels_only()
        {
            using var data = new AceData();
            var provider = data.Resolve<DeviceProvider>();

            // The type id matches the panel, so only the panel comes back and none of its points.
            var result = await provider.GetAllAsync(new DeviceQuery(ServiceFixture.User("division-a", "division-b"), deviceTypeId: "IPanel_B9512G"));

            Assert.Equal(Headquarters, result.Result.Single().Id);
        }

        [Fact]
        public async Task A_filter_that_matches_no_panel_falls_back_to_the_points()
        {
            using var data = new AceData();
            var provider = data.Resolve<DeviceProvider>();

            // No panel matches the name filter, so the provider searches the points and returns
            // the one match, with its type and parent area.
            var result = await provider.GetAllAsync(new DeviceQuery(ServiceFixture.User("division-a", "division-b"), deviceName: "gate"));

            var point = Assert.Single(result.Result);
            Assert.Equal(("wh-point-1", "IPoint_PerimeterArmedAndDisarmedResponse", "wh-area-1"), (point.Id, point.DeviceTypeId, point.ParentAreaId));
        }

        [Fact]
        public async Task Panels_without_a_credential_and_users_without_divisions_see_nothing()
        {
            // The first credential is division-a's, as the credential test below shows. Removing
            // it leaves that panel without one, so a division-a user sees no devices.
            using var data = new AceData(x => x["credentials"].AsArray().RemoveAt(0));
            var provider = data.Resolve<DeviceProvider>();

            var withoutCredential = await provider.GetAllAsync(new DeviceQuery(ServiceFixture.User("division-a")));
            // A user with no granted divisions gets an empty result as well.
            var withoutDivisions = await provider.GetAllAsync(new DeviceQuery(ServiceFixture.User()));

            Assert.Empty(withoutCredential.Result);
            Assert.Empty(withoutDivisions.Result);
        }

        [Fact]
        public async Task Credentials_carry_the_product_id_of_the_panel_type()
        {
            using var data = new AceData();

            // ToListAsync drains the async sequence. The product ids follow the order of the
            // credentials in the data.
            var credentials = await data.Resolve<PanelCredentialService>().GetAllAsync().ToListAsync();

            Assert.Equal(new[] { "B9512", "B5512" }, credentials.Select(x => x.ProductId));
            Assert.Equal(("division-a", "127.0.0.1", 7700), (credentials[0].PanelDivision, credentials[0].IpAddress, credentials[0].Port));
        }

        [Fact]
        public async Task A_panel_type_without_a_product_id_throws()
        {
            // Renaming the second panel type to a name with no product id makes the credential
            // listing throw.
            using var data = new AceData(x => x["panelTypes"][1]["name"] = "D9412GV4");

            // AsTask turns the ValueTask from ToListAsync into the Task that ThrowsAsync expects.
            await Assert.ThrowsAsync<System.InvalidOperationException>(() => data.Resolve<PanelCredentialService>().GetAllAsync().ToListAsync().AsTask());
        }
    }
}
