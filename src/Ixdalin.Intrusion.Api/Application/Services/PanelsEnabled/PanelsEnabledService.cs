/*
 * Returns the ids of panels that the ACE panel configuration marks as enabled for synchronization,
 * delegating wholly to that service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Domain.Common;

namespace Ixdalin.Intrusion.Api.Application.Services.PanelsEnabled
{
    internal class PanelsEnabledService : IPanelsEnabledService
    {
        private readonly IAcePanelConfigService _acePanelConfigService;

        public PanelsEnabledService(IAcePanelConfigService acePanelConfigService)
        {
            _acePanelConfigService = acePanelConfigService ?? throw new ArgumentNullException(nameof(acePanelConfigService));
        }

        public Task<IEnumerable<Guid>> GetAllAsync()
        {
            // The task is handed back without awaiting, so any fault surfaces when the caller
            // awaits it.
            return _acePanelConfigService.GetAllEnabledForSyncAsync();
        }
    }
}
