/*
 * Adds the area and its area type to the user and commands held by the shared rule context, so
 * rules can judge commands against a specific area.
 */
using System;
using System.Collections.Generic;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Area = Ixdalin.Intrusion.Api.Models.Area;
using AreaType = Ixdalin.Intrusion.Api.Models.AreaType;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts
{
    public class AreaCommandRuleContext : CommandRuleContext
    {
        public AreaCommandRuleContext(UserContext userContext, Area area, AreaType areaType, IEnumerable<CommandInfo> commands) : base(userContext, commands)
        {
            // A null area or area type throws at construction.
            Area = area ?? throw new ArgumentNullException(nameof(area));
            AreaType = areaType ?? throw new ArgumentNullException(nameof(areaType));
        }

        public Area Area { get; }
        public AreaType AreaType { get; }
    }
}
