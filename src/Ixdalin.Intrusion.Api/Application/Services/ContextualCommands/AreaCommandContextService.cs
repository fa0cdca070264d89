using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using Ixdalin.Intrusion.Api.Application.Services.Areas;
using Ixdalin.Intrusion.Api.Application.Services.CommandTypes;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using CommandContext = Ixdalin.Intrusion.Api.Models.ContextualCommands.CommandContext;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands
{
    /// <summary>
    ///     Contextual command service specialization for Areas.
    /// </summary>
    internal class AreaCommandContextService : IAreaCommandContextService
    {
        private readonly ILogger<AreaCommandContextService> _logger;
        private readonly IAreaTypeProvider _areaTypeProvider;
        private readonly IAreaProvider _areaProvider;
        private readonly ICommandTypeProvider _commandTypeProvider;
        private readonly ICommandRule[] _rules;
        

        /// <summary>
        ///     Construct an instance of the <see cref="AreaCommandContextService" /> from the specified
        ///     <paramref name="logger" />, <paramref name="areaProvider" />, <paramref name="areaTypeProvider"/>, 
        ///     <paramref name="commandTypeProvider"/>, and <paramref name="rules" />.
        /// </summary>
        /// <param name="logger">
        ///     An <see cref="ILogger" /> instance that will log information about
        ///     <see cref="QueryAsync" /> to be throw on an error condition via the <see cref="ILogger" />.
        /// </param>
        /// <param name="areaProvider">
        ///     The <see cref="IAreaProvider" />  that will provide <see cref="Area"/> metadata information.
        /// </param>
        /// <param name="areaTypeProvider">
        ///     An <see cref="IAreaTypeProvider" /> instance that will provide access to area type metadata
        ///     information.
        /// </param>
        /// <param name="commandTypeProvider">
        ///     An <see cref="ICommandTypeProvider" /> instance that will provide access to command type
        ///     metadata information.
        /// </param>
        /// <param name="rules">
        ///     A collection of <see cref="ICommandRule" /> command rule instances to be applied to the
        ///     context when <see cref="QueryAsync" /> is called.
        /// </param>
        public AreaCommandContextService(ILogger<AreaCommandContextService> logger,
            IAreaProvider areaProvider,
            IAreaTypeProvider areaTypeProvider, 
            ICommandTypeProvider commandTypeProvider,
            IEnumerable<ICommandRule> rules)
        {
            // Every dependency is mandatory. A null argument fails construction at once, not later
            // inside QueryAsync.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _areaProvider = areaProvider ?? throw new ArgumentNullException(nameof(areaProvider));
            _areaTypeProvider = areaTypeProvider ?? throw new ArgumentNullException(nameof(areaTypeProvider));
            // The rules are copied into an array once. Each query then applies the same rules in
            // the same order, and the source sequence is never enumerated again.
            _rules = rules?.ToArray() ?? throw new ArgumentNullException(nameof(rules));
            _commandTypeProvider = commandTypeProvider ?? throw new ArgumentNullException(nameof(commandTypeProvider));

            // At least one rule is required. An empty rule set is rejected here.
            if (_rules.Length == 0)
                throw new ArgumentException(nameof(rules));
        }

        /// <inheritdoc />
        public async Task<CommandContext> QueryAsync(string deviceId, UserContext userContext)
        {
            // A missing user context is logged and yields null instead of throwing, so callers
            // must handle a null result.
            if (userContext == null)
            {
                _logger.LogError("Cannot query context without a valid user context.");
                return null;
            }

            // The id is handed on as an area id. A null context here means the area or its type
            // could not be resolved.
            var context = await CreateContextAsync(deviceId, userContext);
            if (context == null)
            {
                _logger.LogWarning("Failed to create command context for {deviceId}", deviceId);
                return null;
            }

            // Rules run in registration order. Once every command is marked not executable, the
            // remaining rules are skipped, because they cannot change the outcome.
            foreach (var rule in _rules)
            {
                await rule.ApplyAsync(context);
                if (context.AllNotExecutable)
                    break;
            }
            // The caller's id is echoed back unchanged, with one status per collected command.
            return new CommandContext(deviceId, context.Commands.Select(e => e.AsCommandStatus()));
        }

        private async Task<CommandRuleContext> CreateContextAsync(string areaId, UserContext userContext)
        {
            // Get area
            var area = await _areaProvider.GetAsync(areaId, userContext);
            // An unknown area, or one the provider does not return for this user, ends the query
            // with null.
            if (area == null)
            {
                _logger.LogError("Unknown area: {0}", areaId);
                return null;
            }

            // Get type
            var areaType = _areaTypeProvider.GetAreaType(area.AreaTypeId);
            if (areaType == null)
            {
                _logger.LogError("Unknown area type: {0}", area.AreaTypeId);
                return null;
            }

            // Add command descriptors, skipping commands in our 'skip' list. 
            // Only commands that would contain references to devices would cause problems.
            List<CommandInfo> commandInfos = new List<CommandInfo>();
            // A command id listed twice on the area type yields two entries, because nothing here
            // removes duplicates.
            foreach (var commandId in areaType.CommandTypeIds)
            {
                // The skip list uses exact, case-sensitive string matching.
                if (!_skippedCommands.Contains(commandId))
                {
                    var commandType = await _commandTypeProvider.GetCommandTypeAsync(commandId);
                    // An unresolvable command type is logged and dropped. The area's other
                    // commands are still offered.
                    if (commandType == null)
                    {
                        _logger.LogError("Unknown command type: {0}", commandId);
                        continue;
                    }
                    var info = new CommandInfo(commandType);
                    // Every command starts as allowed, and the rules applied afterwards decide
                    // whether it stays so.
                    info.SetAllowed();
                    commandInfos.Add(info);
                }
            }

            return new AreaCommandRuleContext(userContext, area, areaType, commandInfos);
        }

        /// <summary>
        /// The same skip list appears in the device service. Keep both in step if commands are
        /// added.
        /// </summary>
        private static readonly string[] _skippedCommands = new[] { "IPanel_SyncTime" };
    }
}
