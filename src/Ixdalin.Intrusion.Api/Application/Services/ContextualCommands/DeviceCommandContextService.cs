using Ixdalin.Intrusion.Api.Application.Services.CommandTypes;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Application.Services.Devices;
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
    ///     Contextual command service specialization for Panels.
    /// </summary>
    internal class DeviceCommandContextService : IDeviceCommandContextService
    {
        private readonly ILogger<DeviceCommandContextService> _logger;
        private readonly IDeviceTypeProvider _deviceTypeProvider;
        private readonly IDeviceProvider _deviceProvider;
        private readonly ICommandTypeProvider _commandTypeProvider;
        private readonly ICommandRule[] _rules;


        /// <summary>
        ///     Construct an instance of the <see cref="DeviceCommandContextService" /> from the specified
        ///     <paramref name="logger" />, <paramref name="deviceProvider" />, <paramref name="deviceTypeProvider"/>, 
        ///     <paramref name="commandTypeProvider"/>, and <paramref name="rules" />.
        /// </summary>
        /// <param name="logger">
        ///     An <see cref="ILogger" /> instance that will log information about
        ///     <see cref="QueryAsync" /> to be thrown on an error condition via the <see cref="ILogger" />.
        /// </param>
        /// <param name="deviceProvider">
        ///     The <see cref="IDeviceProvider" /> that will provide <see cref="Device" /> metadata information.
        /// </param>
        /// <param name="deviceTypeProvider">
        ///     An <see cref="IDeviceTypeProvider" /> instance that will provide access to panel type metadata information.
        /// </param>
        /// <param name="commandTypeProvider">
        ///     An <see cref="ICommandTypeProvider" /> instance that will provide access to command type
        ///     metadata information.
        /// </param>
        /// <param name="rules">
        ///     A collection of <see cref="ICommandRule" /> command rule instances to be applied to the
        ///     context when <see cref="QueryAsync" /> is called.
        /// </param>
        public DeviceCommandContextService(ILogger<DeviceCommandContextService> logger,
            IDeviceProvider deviceProvider,
            IDeviceTypeProvider deviceTypeProvider, 
            ICommandTypeProvider commandTypeProvider,
            IEnumerable<ICommandRule> rules)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            _deviceTypeProvider = deviceTypeProvider ?? throw new ArgumentNullException(nameof(deviceTypeProvider));
            // The rules are copied into an array once. Every query then sees the same rules in a
            // fixed order, and a lazily built sequence is not re-enumerated per call.
            _rules = rules?.ToArray() ?? throw new ArgumentNullException(nameof(rules));
            _commandTypeProvider = commandTypeProvider ?? throw new ArgumentNullException(nameof(commandTypeProvider));

            // At least one rule is required. Construction fails if the rule set is empty.
            if (_rules.Length == 0)
                throw new ArgumentException(nameof(rules));
        }

        /// <inheritdoc />
        public async Task<CommandContext> QueryAsync(string deviceId, UserContext userContext)
        {
            // A missing user context is logged and answered with null, not an exception, so
            // callers must check for null.
            if (userContext == null)
            {
                _logger.LogError("Cannot query context without a valid user context.");
                return null;
            }

            // A null result here means the device or its device type could not be resolved for
            // this user.
            var context = await CreateContextAsync(deviceId, userContext);
            if (context == null)
            {
                _logger.LogWarning("Failed to create command context for {deviceId}", deviceId);
                return null;
            }

            // Rules apply in registration order. Evaluation stops as soon as no command remains
            // executable, so later rules may never run for a query.
            foreach (var rule in _rules)
            {
                await rule.ApplyAsync(context);
                if (context.AllNotExecutable)
                    break;
            }
            // The result carries the requested id as given, with one status per command that
            // survived lookup and skipping.
            return new CommandContext(deviceId, context.Commands.Select(e => e.AsCommandStatus()));
        }

        private async Task<CommandRuleContext> CreateContextAsync(string deviceId, UserContext userContext)
        {
            // Get panel
            var device = await _deviceProvider.GetAsync(deviceId, userContext);
            // An unknown device, or one the provider withholds for this user, ends the query with
            // null.
            if (device == null)
            {
                _logger.LogError("Unknown device: {deviceId}", deviceId);
                return null;
            }

            // Get panel type
            var deviceType = _deviceTypeProvider.GetDeviceType(device.DeviceTypeId);
            if (deviceType == null)
            {
                _logger.LogError("Unknown panel type: {0}", device.DeviceTypeId);
                return null;
            }

            // Add command descriptors, skipping commands in our 'skip' list. 
            // Only commands that would contain references to area 0 or area devices would cause problems.
            List<CommandInfo> commandInfos = new List<CommandInfo>();
            // Duplicate command ids on the device type are not collapsed and produce duplicate
            // statuses.
            foreach (var commandId in deviceType.CommandTypeIds)
            {
                // Skipped ids are matched exactly and case-sensitively.
                if (!_skippedCommands.Contains(commandId))
                {
                    var commandType = await _commandTypeProvider.GetCommandTypeAsync(commandId);
                    // A missing command type only drops that command. The rest of the device's
                    // commands are still reported.
                    if (commandType == null)
                    {
                        _logger.LogError("Unknown command type: {commandTypeId}", commandId);
                        continue;
                    }
                    var info = new CommandInfo(commandType);
                    // Commands begin as allowed, and the rules run later decide whether each
                    // remains so.
                    info.SetAllowed();
                    commandInfos.Add(info);
                }
            }

            return new DeviceCommandRuleContext(userContext, device, deviceType, commandInfos);
        }

        /// <summary>
        /// This list mirrors the one in the area service. A change to one usually belongs in both.
        /// </summary>
        private static readonly string[] _skippedCommands = new[] { "IPanel_SyncTime" };
    }
}
