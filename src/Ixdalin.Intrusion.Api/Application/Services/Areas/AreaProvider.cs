/*
 * Resolves the intrusion areas a caller may see. Panels are first narrowed to those in the user's
 * granted divisions that also have a credential record. Then each remaining panel's areas are
 * fetched concurrently and mapped to API models. GetAsync takes the first match across panels, and
 * QueryAsync joins every panel's results and pages them with a one-item look-ahead that decides
 * whether a next page exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Api.Application.Services.Panels;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Properties;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Area = Ixdalin.Intrusion.Api.Models.Area;

namespace Ixdalin.Intrusion.Api.Application.Services.Areas
{
    /// <summary>
    /// Default implementation of <see cref="IAreaProvider"/>.
    /// </summary>
    internal class AreaProvider : IAreaProvider
    {
        private readonly IAcePanelService _panelService;
        private readonly IAcePanelAreaService _panelAreaService;
        private readonly IPanelCredentialService _panelCredentialService;
        private readonly IMapper _mapper;

        public AreaProvider(
            IAcePanelService panelService, 
            IAcePanelAreaService panelAreaService,
            IPanelCredentialService panelCredentialService, 
            IMapper mapper)
        {
            _panelService = panelService ?? throw new ArgumentNullException(nameof(panelService));
            _panelAreaService = panelAreaService ?? throw new ArgumentNullException(nameof(panelAreaService));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _panelCredentialService = panelCredentialService ?? throw new ArgumentNullException(nameof(panelCredentialService));
        }

        public async Task<Area> GetAsync(string areaId, UserContext userContext)
        {
            // With no user context or no granted divisions this list is empty, so no requests are
            // made and area below ends up null.
            var panels = await GetPanelsAsync(userContext);

            // ToList starts one request per panel before any await, so panels are queried
            // concurrently and GetAllAsync is not invoked again when the tasks are enumerated
            // later.
            var tasks = panels.Select(panel => _panelAreaService
                .GetAllAsync(panel.Id, areaId, null)).ToList();

            // If any panel request faults, WhenAll rethrows and the whole call fails instead of
            // returning partial results.
            await Task.WhenAll(tasks);

            // GetResult does not block because WhenAll has already completed every task; results
            // are flattened in panel order, so the first panel returning an area for this id wins.
            var area = tasks.SelectMany(x => x.GetAwaiter().GetResult()).FirstOrDefault();

            return _mapper.Map<Ace.Integration.Models.AcePanelArea, Area>(area);
        }

        public async Task<AreaQueryResponse> QueryAsync(AreaQuery query)
        {
            var panels = await GetPanelsAsync(query.UserContext);

            var tasks = panels.Select(panel => _panelAreaService
                .GetAllAsync(panel.Id, query.AreaId, query.AreaTypeId)).ToList();

            await Task.WhenAll(tasks);

            // Paging runs over the combined in-memory list of every panel's areas and takes one
            // item beyond the page, and only those items are mapped. Example: Skip 20 and Take 10
            // with 35 areas gives 11 items and nextPage 30, while with 25 areas it gives 5 items
            // and nextPage null.
            var areas = tasks.SelectMany(x => x.GetAwaiter().GetResult()).Skip(query.Skip).Take(query.Take + 1)
                .Select(pa => _mapper.Map<Ace.Integration.Models.AcePanelArea, Area>(pa)).ToList();

            int? nextPage = areas.Count > query.Take ? query.Skip + query.Take : (int?)null;
            // Drops the look-ahead item, so at most Take areas are returned.
            return new AreaQueryResponse(areas.Take(query.Take), nextPage);
        }

                /// <summary>
        /// Gets panels for given user context
        /// </summary>
        /// <param name="userContext">User context</param>
        /// <returns>Collection of panels</returns>
        private async Task<IEnumerable<Ace.Integration.Models.AcePanel>> GetPanelsAsync(UserContext userContext)
        {
            // If there are no user context or there are no granted divisions return empty result
            if (userContext == null ||
                userContext.GrantedDivisions == null ||
                userContext.GrantedDivisions.Count == 0)
            {
                return Array.Empty<Ace.Integration.Models.AcePanel>();
            }
            // Get set of panels to show
            var panelsToShow = await PanelsToShowAsync();
            // Get accessible panels only
            var panels = await _panelService
                                .GetAllAsync(scenarioId: null, categoryId: null, tagId: null,
                                             divisionIds: userContext.GrantedDivisions.Keys);

            // A panel is kept only if it is both in a granted division and listed in the
            // credential records; Contains on the IList scans linearly for each panel.
            return panels.Where(x => panelsToShow.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Get collection of panels to show
        /// </summary>
        /// <returns>Collection of panels to show</returns>
        private async Task<IList<string>> PanelsToShowAsync()
        {
            // Loads every credential record and keeps only PanelId; duplicate ids do no harm
            // because the list is used only for membership checks.
            var panels = await _panelCredentialService.GetAllAsync().ToListAsync();

            return panels.Select(x => x.PanelId).ToList();
        }
    }
}
