/*
 * Fetches entity states through a MassTransit request client and caches them per source id, so
 * later lookups for the same device reuse the first response. GetStatesAsync checks arguments,
 * loads the source's states on demand and filters them by type id; IsOfflineAsync builds on it
 * using the CONNECTION state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.States;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers
{
    internal class ContextStateProvider : IContextStateProvider
    {
        private readonly ILogger<ContextStateProvider> _logger;
        private readonly IRequestClient<IStatesRequest> _statesClient;

        /// <summary>
        /// Keyed by source id only, so the states cached under a key are those loaded for the user
        /// context of the first call that returned any states.
        /// </summary>
        private readonly IDictionary<string, IList<State>> _cache;

        public ContextStateProvider(
            ILogger<ContextStateProvider> logger,
            IRequestClient<IStatesRequest> statesClient)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _statesClient = statesClient ?? throw new ArgumentNullException(nameof(statesClient));

            _cache = new Dictionary<string, IList<State>>();
        }

        public async Task<bool> IsOfflineAsync(UserContext userContext, string deviceId)
        {
            if (userContext is null) throw new ArgumentNullException(nameof(userContext));
            if (string.IsNullOrEmpty(deviceId)) throw new ArgumentNullException(nameof(deviceId));

            var states = await GetStatesAsync(userContext, deviceId, "CONNECTION");
            // A source with no CONNECTION state is treated as offline.
            if (states is {Count: 0})
            {
                return true;
            }

            var state = states.FirstOrDefault();
            // Only the first CONNECTION state counts; for example a value of OFFLINE, or a null
            // value, yields true.
            return state?.Value != "ONLINE";
        }

        /// <summary>
        /// Arguments are checked here, outside the async method, so bad input throws at the call
        /// rather than through the returned task.
        /// </summary>
        public Task<IReadOnlyCollection<State>> GetStatesAsync(UserContext userContext, string sourceId, string typeId = null)
        {
            if (userContext is null) throw new ArgumentNullException(nameof(userContext));
            if (string.IsNullOrEmpty(sourceId)) throw new ArgumentNullException(nameof(sourceId));

            return InternalGetStatesAsync(userContext, sourceId, typeId);
        }

        private async Task LoadDeviceStatesAsync(string sourceId, UserContext userContext)
        {
            // A cached non-empty list skips the request; an empty list, left by an earlier
            // response with no states, triggers a fresh request whose results are appended.
            if (_cache.TryGetValue(sourceId, out var value) && value.Count > 0)
            {
                return;
            }

            var request = new StatesRequest
            {
                EntityIds = string.IsNullOrEmpty(sourceId) ? null : new []{ sourceId },
                UserContext = userContext
            };

            var response = await _statesClient.GetResponse<IStatesResponse>(request);
            var states = response?.Message?.States;
            
            if (!_cache.ContainsKey(sourceId))
            {
                _cache[sourceId] = new List<State>();
            }

            // A null response, message or state collection leaves the list empty rather than
            // failing.
            foreach (var state in states ?? Enumerable.Empty<StateEntityValue>())
            {
                _cache[sourceId].Add(
                    new State
                    {
                        SourceId = state.Entity.EntityId,
                        TypeId = state.StateValue.TypeId,
                        Value = state.StateValue.Value,
                        LastUpdated = state.StateValue.LastUpdated
                    });
            }
        }

        private async Task<IReadOnlyCollection<State>> InternalGetStatesAsync(UserContext userContext, string sourceId, string typeId = null)
        {
            await LoadDeviceStatesAsync(sourceId, userContext);
            
            var result = _cache[sourceId].AsQueryable();
            if (!string.IsNullOrEmpty(typeId))
            {
                result = result.Where(x => x.TypeId == typeId);
            }
            
            // Copies the filtered states into a new list so callers hold a snapshot that later
            // cache additions do not change.
            return result.ToList().AsReadOnly();
        }
    }
}
