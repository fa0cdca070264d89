/*
 * Tracks a synchronization state per panel in memory and writes changes through to the ACE
 * database. Every read and write runs under one async lock, so a state change has its database
 * update and cache update finish before any other caller can read or change state. A panel never
 * set reads as Unknown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Ace.Integration;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Ace.Integration.Models;
using Ixdalin.Intrusion.Domain.Common;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.PanelState
{
    internal class PanelStateService : IPanelStateService
    {
        private readonly ILogger<PanelStateService> _logger;
        /// <summary>
        /// Holds only states set since this instance was created; it is not loaded from the
        /// database.
        /// </summary>
        private readonly IDictionary<Guid, PanelStates> _panelStates;
        private readonly IAcePanelService _acePanelService;
        /// <summary>
        /// SemaphoreSlim is used instead of lock because the critical section awaits the database
        /// update.
        /// </summary>
        private readonly SemaphoreSlim _mutex;

        public PanelStateService(ILogger<PanelStateService> logger, IAcePanelService acePanelService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mutex = new SemaphoreSlim(1, 1);
            _panelStates = new Dictionary<Guid, PanelStates>();
            _acePanelService = acePanelService ?? throw new ArgumentNullException(nameof(acePanelService));
        }

        public async Task<PanelStates> GetPanelStateAsync(Guid panelId)
        {
            // An empty id is rejected with ArgumentNullException even though Guid is not nullable.
            if (panelId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(panelId));
            }

            await _mutex.WaitAsync();
            try
            {
                return InternalGetPanelState(panelId);
            }
            finally
            {
                _mutex.Release();
            }
        }

        public async Task SetPanelStateAsync(Guid panelId, PanelStates newState)
        {
            if (panelId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(panelId));
            }

            await _mutex.WaitAsync();
            try
            {
                var state = InternalGetPanelState(panelId);
                // Setting the current state again causes no log entry and no database write.
                if (state == newState)
                {
                    return;
                }

                _logger.LogInformation("Panel: {0} - Updating panel state: {1} -> {2}", panelId, state, newState);
                // The database is written before the cache, so if this throws the cache keeps the
                // old state and a retry with the same state is not skipped.
                await UpdateDatabaseAsync(panelId, ToString(newState));

                // Reached even when the panel was missing from the database, since that case only
                // logs a warning.
                _panelStates[panelId] = newState;
            }
            finally
            {
                _mutex.Release();
            }
        }

        private static string? ToString(PanelStates state)
        {
            // Only InSync and Pending have a stored text; every other state, including Unknown,
            // maps to null.
            return state switch
            {
                PanelStates.InSync => Constants.INSYNC,
                PanelStates.Pending => Constants.PENDING,
                _ => null
            };
        }

        private async Task UpdateDatabaseAsync(Guid panelId, string newState)
        {
            // The panel row is looked up by its external id, which is the same Guid used as the
            // cache key.
            if (await _acePanelService.GetByExternalIdAsync(panelId) is { } acePanel)
            {
                acePanel.State = newState;
                acePanel.DateUpdated = DateTime.UtcNow;
                acePanel.Reviser = Constants.Reviser;

                await _acePanelService.UpdateAsync(acePanel);
            }
            else
            {
                _logger.LogWarning("Panel {0} not found in ACE database", panelId);
            }
        }

        private PanelStates InternalGetPanelState(Guid panelId)
        {
            return _panelStates.TryGetValue(panelId, out var state) ? state : PanelStates.Unknown;
        }
    }
}
