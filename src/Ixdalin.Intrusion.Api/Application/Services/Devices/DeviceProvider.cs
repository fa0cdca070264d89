/*
 * Lists the panels and panel points a user may see, as pages of Models.Device. Panels come from
 * the panel service limited to the user's granted divisions and then to panel IDs known to the
 * credential service; points are fetched per visible panel, concurrently. Without filters a page
 * draws from all visible panels followed by all their points; with filters it draws from matching
 * panels or, only when none match, from matching points. Entries without a device type are dropped
 * before BuildResult applies skip and take.
 */
namespace Ixdalin.Intrusion.Api.Application.Services.Devices
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixdalin.Intrusion.Ace.Integration.Models;
    using Ixdalin.Intrusion.Ace.Integration.Services;
    using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
    using Ixdalin.Intrusion.Api.Application.Services.Panels;
    using Ixdalin.Intrusion.Api.Models;
    using Ixdalin.MessageBroker.Contracts.Payloads;

    using Microsoft.Extensions.Logging;

    #endregion Using Directives

    internal class DeviceProvider : IDeviceProvider
    {
        private readonly ILogger<DeviceProvider> _logger;
        private readonly IAcePanelService _panelService;
        private readonly IAcePanelTypeService _panelTypeService;
        private readonly IPanelCredentialService _panelCredentialService;
        private readonly IAcePanelPointService _pointService;

        public DeviceProvider(
            ILogger<DeviceProvider> logger,
            IAcePanelService panelService,
            IAcePanelPointService pointService,
            IPanelCredentialService panelCredentialService,
            IAcePanelTypeService panelTypeService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _panelService = panelService ?? throw new ArgumentNullException(nameof(panelService));
            _panelTypeService = panelTypeService ?? throw new ArgumentNullException(nameof(panelTypeService));
            _panelCredentialService = panelCredentialService ?? throw new ArgumentNullException(nameof(panelCredentialService));
            _pointService = pointService ?? throw new ArgumentNullException(nameof(pointService));
        }

        /// <summary>
        /// Runs the filtered search with only the identifier set, so credential and division limits
        /// apply; the first device of the resulting page, or null, is returned.
        /// </summary>
        public async Task<Models.Device> GetAsync(string deviceId, UserContext userContext)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            var query = new DeviceQuery(userContext, deviceId: deviceId);
            var results = await GetAllAsync(query);

            return results.Result.Count == 0 ? null : results.Result.FirstOrDefault();
        }

        public Task<DeviceQueryResponse> GetAllAsync(DeviceQuery query)
        {
            // Only null is tested, so an empty string still counts as a filter and takes the
            // filtered path.
            if (query.DeviceId == null && query.DeviceName == null && query.DeviceTypeId == null)
            {
                return InternalGetAllAsync(query.UserContext.GrantedDivisions.Keys, query.Take, query.Skip);
            }

            // Filters are set
            return InternalGetAllAsync(query);
        }

        private async Task<DeviceQueryResponse> InternalGetAllAsync(DeviceQuery query)
        {
            IEnumerable<string> panelsToShow = await PanelsToShowAsync();

            // The panel service applies the filters; the Where then keeps only panels whose Id is
            // in the credential list.
            var acePanels = (await _panelService.GetAllAsync(query.DeviceId, query.DeviceName, query.DeviceTypeId, query.UserContext.GrantedDivisions.Keys)).Where(x => panelsToShow.Contains(x.Id)).ToList();
            // The fallback is decided on raw panel matches: a panel that matches but is later
            // dropped by ConvertAsync leaves an empty result, and points are not searched.
            if (acePanels.Count == 0)
            {
                acePanels = (await _panelService.GetAllAsync(null, null, null, query.UserContext.GrantedDivisions.Keys)).Where(x => panelsToShow.Contains(x.Id)).ToList();
                var tasks = acePanels.Select(panel => _pointService.GetAllAsync(panel.Id, query.DeviceId, query.DeviceName, query.DeviceTypeId)).ToList();
                await Task.WhenAll(tasks);

                // WhenAll has already completed every task successfully, so GetResult returns
                // without blocking.
                var acePoints = tasks.SelectMany(task => task.GetAwaiter().GetResult()).ToList();

                var devices = (acePoints == null || !acePoints.Any()) ? Array.Empty<Models.Device>() : await ConvertAsync(acePoints);

                return BuildResult(devices, query.Take, query.Skip);
            }

            var convertedAcePanels = await ConvertAsync(acePanels);

            return BuildResult(convertedAcePanels.ToList(), query.Take, query.Skip);
        }

        private async Task<DeviceQueryResponse> InternalGetAllAsync(IEnumerable<string> divisionIds, int take, int skip)
        {
            IEnumerable<string> panelsToShow = await PanelsToShowAsync();
            var panels = (await _panelService.GetAllAsync(null, null, null, divisionIds)).Where(x => panelsToShow.Contains(x.Id))
                .ToList();

            var tasks = panels.Select(panel => _pointService.GetAllAsync(panel.Id, null, null, null)).ToList();
            await Task.WhenAll(tasks);

            var points = tasks.SelectMany(task => task.GetAwaiter().GetResult()).ToList();

            var devPanels = (panels == null || !panels.Any()) ? Array.Empty<Models.Device>() : await ConvertAsync(panels);
            var devPoints = (points == null || !points.Any()) ? Array.Empty<Models.Device>() : await ConvertAsync(points);

            // Panels come first, then points, so paging walks through all panels before reaching
            // any point.
            var combinedDevices = devPanels.Concat(devPoints).ToList();

            return BuildResult(combinedDevices, take, skip);
        }

        private DeviceQueryResponse BuildResult(IEnumerable<Models.Device> devices, int take, int skip)
        {
            var results = devices.Skip(skip).Take(take).ToList();

            // A full page signals more may follow: with 25 devices and take 10, skip 10 gives 10
            // results and nextSkip 20, while skip 20 gives 5 results and null.
            int? nextSkip = results.Count >= take ? (skip + take) : (int?)null;
            return new DeviceQueryResponse(results, nextSkip);
        }

        private async Task<IEnumerable<Models.Device>> ConvertAsync(IEnumerable<AcePanel> panels)
        {
            // Maps panel type Id to Name; ToDictionary throws if the service returns a duplicate
            // Id.
            var panelTypes = (await _panelTypeService.GetAllAsync()).ToDictionary(x => x.Id, y => y.Name);

            Models.Device Selector(AcePanel panel)
            {
                // Converted IPanel device types begin with "IPanel_" - see DeviceTypeProvider.GetDeviceTypes()
                string ConvertDeviceTypeId(AcePanel panel)
                {
                    if (!panelTypes.TryGetValue(panel.PanelTypeId, out string deviceTypeId))
                    {
                        return null;
                    }

                    // The identifier is the prefix followed by the panel type's Name, not its Id.
                    return $"{DeviceTypeConstants.DeviceTypePrefix}{deviceTypeId}";
                }

                return new Models.Device(panel.Id, "IP", panel.Name, null, ConvertDeviceTypeId(panel));
            }

            // Panels whose PanelTypeId is missing from the map get a null type and are removed
            // here.
            return panels.Select(Selector).Where(x => x.DeviceTypeId != null).ToList();
        }

        private Task<IEnumerable<Models.Device>> ConvertAsync(IEnumerable<AcePanelPoint> points)
        {
            Models.Device Selector(AcePanelPoint point)
            {
                return new Models.Device(point.Id, "IP", point.Name, null, point.PointType, point.PanelId, point.AreaId);
            }

            // PointType is used unchanged as the device type, so points with a null PointType are
            // dropped; the synchronous result is wrapped in a completed task.
            var result = points.Select(Selector).Where(x => x.DeviceTypeId != null).ToList();
            return Task.FromResult(result.AsEnumerable());
        }

        private async Task<IEnumerable<string>> PanelsToShowAsync()
        {
            // The whole credential list is read on every request, and only its PanelId values are
            // kept.
            var panels = await _panelCredentialService.GetAllAsync().ToListAsync();
            return panels.Select(x => x.PanelId).ToList();
        }
    }
}
