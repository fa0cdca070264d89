/*
 * xUnit tests that run against the service shared by the "service" collection. Each test sends one
 * or two catalogue requests through the fixture's RequestAsync, with anonymous objects as message
 * bodies, and checks the reply. The tests cover the domain filter, cursor paging of event and
 * command types, and the device and area type catalogues. One test publishes the version command
 * and waits for the fact that the fixture captures.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.Commands.Versions;
using Ixdalin.MessageBroker.Contracts.RequestResponse.AreaTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.CommandTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.DeviceTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using MassTransit;
using Xunit;

namespace Ixdalin.Intrusion.Api.Tests
{
    /// <summary>
    /// The service starts, and answers the catalogue queries and the version command.
    /// </summary>
    [Collection("service")]
    public class CatalogueTests
    {
        /// <summary>
        /// xUnit supplies this fixture for the "service" collection, so any state that one test
        /// changes in the service can be seen by the other tests of the collection.
        /// </summary>
        private readonly ServiceFixture _service;

        public CatalogueTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task Service_starts_and_logs_no_error()
        {
            // Up to its first synchronization, which asks the AMS for the RPS-API endpoint.
            await ServiceFixture.EventuallyAsync(() => Task.FromResult(_service.Log.Any(x => x != null && x.Contains("RPS-API backend is not available"))));
            // TakeWhile stops at the first line that holds the RPS-API message, so the checks
            // below cover only startup and not the lines logged after that first failed
            // synchronization. Null entries pass through and are skipped by both assertions.
            var log = _service.Log.TakeWhile(x => x == null || !x.Contains("RPS-API backend is not available")).ToList();

            Assert.Contains(log, x => x != null && x.Contains("Starting control panel sessions"));
            // The spaces around ERR keep the check from matching words that merely contain those
            // letters.
            Assert.DoesNotContain(log, x => x != null && x.Contains(" ERR "));
        }

        [Fact]
        public async Task Requests_of_another_domain_get_no_reply()
        {
            // A request for domain "AC" is expected to get no reply, so the request client gives
            // up after the 3 seconds passed here and throws RequestTimeoutException.
            await Assert.ThrowsAsync<RequestTimeoutException>(() =>
                _service.RequestAsync<IDeviceTypesRequest, IDeviceTypesResponse>(new { DomainId = "AC" }, seconds: 3));
        }

        [Fact]
        public async Task Event_types_are_filtered_and_paged_through_the_cursor()
        {
            // The limit of 2 splits the warning event types into pages of two.
            var request = new { DomainId = "IP", Category = "EventCategories.Warning", PagingRequest = new { Limit = 2 } };
            var first = await _service.RequestAsync<IEventTypesRequest, IEventTypesResponse>(request);
            // The second request repeats the filters and passes back the first page's cursor, so
            // its page starts after the first two items. The names DomainId and Category are
            // inferred from the member accesses.
            var second = await _service.RequestAsync<IEventTypesRequest, IEventTypesResponse>(new
            {
                request.DomainId,
                request.Category,
                PagingRequest = new { Limit = 2, first.PagingResponse.Cursor },
            });

            Assert.Equal(new[] { "IPANEL.ST.CON.OFFLINE", "IPANEL.ST.BAT.ALERT" }, first.EventTypes.Select(x => x.Id));
            Assert.Equal(new[] { "IPANEL.ST.PWR.ALERT", "IPANEL.ST.EVENTLOG.OVERFLOW" }, second.EventTypes.Select(x => x.Id));
            // The property holds JSON text. Splitting on quote marks puts the second quoted string
            // at index 3: for {"Name":"Intrusion"} the parts are {, Name, :, Intrusion and }, so
            // index 3 gives Intrusion.
            Assert.Equal("Intrusion", first.EventTypes[0].Properties["AmsEventCategories.6666.EventCategoryJson"].Split('"')[3]);
        }

        [Fact]
        public async Task Device_types_are_the_panels_and_points()
        {
            var response = await _service.RequestAsync<IDeviceTypesRequest, IDeviceTypesResponse>(new { DomainId = "IP" });

            Assert.Equal(16, response.DeviceTypes.Count);
            Assert.Contains("CONNECTION", response.DeviceTypes.Single(x => x.Id == "IPanel_B9512G").StateTypeIds);
            Assert.Contains("IPoint_Bypass", response.DeviceTypes.Single(x => x.Id == "IPoint_Fire").CommandTypeIds);
        }

        [Fact]
        public async Task Command_types_are_filtered_and_paged_through_the_cursor()
        {
            var byId = await _service.RequestAsync<ICommandTypesRequest, ICommandTypesResponse>(new { DomainId = "IP", UserContext = ServiceFixture.User(), Id = "IPoint_Bypass" });
            // With no Id filter and a limit of 10, the first page is full.
            var first = await _service.RequestAsync<ICommandTypesRequest, ICommandTypesResponse>(new { DomainId = "IP", UserContext = ServiceFixture.User(), PagingRequest = new { Limit = 10 } });
            var second = await _service.RequestAsync<ICommandTypesRequest, ICommandTypesResponse>(new
            {
                DomainId = "IP",
                UserContext = ServiceFixture.User(),
                PagingRequest = new { Limit = 10, first.PagingResponse.Cursor },
            });

            Assert.Equal("IntrusionControl", byId.CommandTypes.Single().Properties["CommandTypePropertiesKeys.RequiredPermissionName"]);
            Assert.Equal(10, first.CommandTypes.Count);
            // Ten items on the first page and a single one on the second mean the catalogue holds
            // 11 command types in all.
            Assert.Equal("IPoint_UnBypass", second.CommandTypes.Single().Id);
            // A null cursor marks the last page.
            Assert.Null(second.PagingResponse.Cursor);
        }

        [Fact]
        public async Task Area_types_are_the_intrusion_area()
        {
            var response = await _service.RequestAsync<IAreaTypesRequest, IAreaTypesResponse>(new { DomainId = "IP" });

            // Assert.Single fails unless the list has exactly one element, and returns that
            // element.
            var areaType = Assert.Single(response.AreaTypes);
            Assert.Equal("IArea", areaType.Id);
            Assert.Contains("IArea_ArmDisarm_Disarm_Area", areaType.CommandTypeIds);
        }

        [Fact]
        public async Task Version_command_publishes_the_version_fact()
        {
            // The command has no members, so an empty anonymous object is enough to publish it.
            await _service.Bus.Publish<ISendVersionCommand>(new { });

            // WaitAsync throws TimeoutException after 10 seconds, so a missing fact fails the test
            // instead of hanging it.
            var fact = await _service.VersionFact.Task.WaitAsync(System.TimeSpan.FromSeconds(10));

            Assert.Equal("AccessManagementSystemIntrusion", fact.Id);
            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), fact.Version);
        }
    }
}
