/*
 * Serves a fixed catalogue of command types. The constructor builds the panel, area and point
 * types once, gives each a required-permission property, checks identifier and domain lengths, and
 * caches the results by id. Queries filter the cached values by optional id, name, category and
 * tag, then page them with a one-item look-ahead. Single lookups read the cache directly. Both
 * public methods finish synchronously and return already-completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Configuration;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Properties;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.CommandTypes
{
    /// <summary>
    /// Default implementation for <see cref="ICommandTypeProvider"/>
    /// </summary>
    internal class CommandTypeProvider : ICommandTypeProvider
    {
        /// <summary>
        /// Keyed by Id with case-sensitive comparison; a duplicate id across the three groups would
        /// make ToDictionary throw during construction.
        /// </summary>
        private readonly Dictionary<string, CommandType> _commandTypes;
        private readonly ILogger<CommandTypeProvider> _logger;

        public CommandTypeProvider(ILogger<CommandTypeProvider> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // build available command types
            var commandTypes = BuildCommandTypes().ToList();
            // BuildCommandTypes was materialized once with ToList, so the objects checked here are
            // the same instances that get cached, permission property included.
            foreach (var ct in commandTypes)
            {
                // The limit is 64 characters, twice the area-type limit; the longest built id,
                // "IArea_ArmDisarm_All_On_Instant", has 30.
                if (ct.Id.Length > 64)
                {
                    throw new Exception("Max. command type identifier length exceeded");
                }

                if (ct.DomainId.Length > 8)
                {
                    throw new Exception("Max. domain length exceeded");
                }
            }

            // cache them to retain state
            _commandTypes = commandTypes.ToDictionary(x => x.Id);
        }

        /// <summary>
        /// Returns a Task only to fit the asynchronous interface; nothing is awaited.
        /// </summary>
        public Task<CommandTypeQueryResponse> GetCommandTypesAsync(CommandTypeQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            _logger.LogDebug("Received request for command types");

            // filter, then page results
            var filtered = FilterCommandTypes(query).Skip(query.Skip).Take(query.Take + 1).ToList();

            // find out if there is "next" page
            int? nextPage = filtered.Count > query.Take ? query.Skip + query.Take : (int?)null;

            // finally, trim to requested page size
            var trimmed = filtered.Take(query.Take);
            // Example with the 11 built types and no filters: Skip 0, Take 5 yields 6 items,
            // nextPage 5 and 5 returned; Skip 5 yields 6, nextPage 10; Skip 10 yields 1 item and
            // nextPage null.
            var response = new CommandTypeQueryResponse(trimmed, nextPage);

            return Task.FromResult(response);
        }

        public Task<CommandType> GetCommandTypeAsync(string commandTypeId)
        {
            // Null or empty throws, while an unknown id produces a completed task carrying null.
            if (string.IsNullOrEmpty(commandTypeId))
            {
                throw new ArgumentNullException(nameof(commandTypeId));
            }

            _logger.LogDebug("Received request for command type: {0}", commandTypeId);

            if (!_commandTypes.TryGetValue(commandTypeId, out var model))
            {
                return Task.FromResult((CommandType)null);
            }

            return Task.FromResult(model);
        }

        private IQueryable<CommandType> FilterCommandTypes(CommandTypeQuery query)
        {
            // AsQueryable over an in-memory collection still runs as LINQ to Objects; each
            // non-null criterion adds a Where, so the criteria combine with AND and a null
            // criterion applies no filter.
            var filteredCommandTypes = _commandTypes.Values.AsQueryable();

            if (query.Id != null)
            {
                // Exact, case-sensitive match on the id.
                filteredCommandTypes = filteredCommandTypes.Where(x => x.Id == query.Id);
            }

            if (query.Name != null)
            {
                // string.Contains is an ordinal, case-sensitive substring test, unlike the
                // category and tag filters below.
                filteredCommandTypes = filteredCommandTypes.Where(x => x.Name.Contains(query.Name));
            }

            if (query.Category != null)
            {
                // Categories and tags match whole values, ignoring case, so "Alarm" matches
                // "alarm" but not "alarms".
                filteredCommandTypes = filteredCommandTypes
                    .Where(x => x.Categories.Contains(query.Category, StringComparer.InvariantCultureIgnoreCase));
            }

            if (query.Tag != null)
            {
                filteredCommandTypes = filteredCommandTypes
                    .Where(x => x.Tags.Contains(query.Tag, StringComparer.InvariantCultureIgnoreCase));
            }

            return filteredCommandTypes;
        }

        private static IEnumerable<CommandType> BuildCommandTypes()
        {
            // Concatenated in panel, area, point order; ToList makes a single list so the ForEach
            // below edits the very instances that are returned.
            var commandTypes = PanelCommandTypes.Concat(AreaCommandTypes).Concat(PointCommandTypes).ToList();

            // modify entries by adding custom properties
            commandTypes.ForEach(x =>
            {
                // Every command type gets the same entry, whose value is the name of
                // CommandPermission.IntrusionControl.
                x.Properties.Add("CommandTypePropertiesKeys.RequiredPermissionName", nameof(CommandPermission.IntrusionControl));
            });

            return commandTypes;
        }

        /// <summary>
        /// Each read builds new arrays and CommandType objects; the only reader is
        /// BuildCommandTypes during construction.
        /// </summary>
        private static IEnumerable<CommandType> PanelCommandTypes
        {
            get
            {
                return new[]
                {
                    new CommandType(
                        "IPanel_SyncTime",
                        "IP",
                        Resource.CommandTypeName_SyncPanelTime)
                };
            }
        }

        /// <summary>
        /// These eight ids match the command list given to the area type in AreaTypeProvider.
        /// </summary>
        private static IEnumerable<CommandType> AreaCommandTypes
        {
            get
            {
                return new[]
                {
                    new CommandType(
                        "IArea_Active_Bell",
                        "IP",
                        Resource.CommandTypeName_AreaActivateBell),
                    new CommandType(
                        "IArea_Silence_Bell",
                        "IP",
                        Resource.CommandTypeName_AreaSilenceBell),
                    new CommandType(
                        "IArea_Reset_Sensors",
                        "IP",
                        Resource.CommandTypeName_AreaResetSensors),
                    new CommandType(
                        "IArea_ArmDisarm_Disarm_Area",
                        "IP",
                        Resource.CommandTypeName_AreaDisarm),
                    new CommandType(
                        "IArea_ArmDisarm_All_On_Instant",
                        "IP",
                        Resource.CommandTypeName_AreaAllOnInstant),
                    new CommandType(
                        "IArea_ArmDisarm_All_On_Delay",
                        "IP",
                        Resource.CommandTypeName_AreaAllOnDelay),
                    new CommandType(
                        "IArea_ArmDisarm_Part_On_Instant",
                        "IP",
                        Resource.CommandTypeName_AreaPartOnInstant),
                    new CommandType(
                        "IArea_ArmDisarm_Part_On_Delay",
                        "IP",
                        Resource.CommandTypeName_AreaPartOnDelay)
                };
            }
        }

        private static IEnumerable<CommandType> PointCommandTypes
        {
            get
            {
                return new[]
                {
                    new CommandType(
                        "IPoint_Bypass",
                        "IP",
                        Resource.CommandTypeName_Bypass),
                    new CommandType(
                        "IPoint_UnBypass",
                        "IP",
                        Resource.CommandTypeName_UnBypass)
                };
            }
        }
    }
}
