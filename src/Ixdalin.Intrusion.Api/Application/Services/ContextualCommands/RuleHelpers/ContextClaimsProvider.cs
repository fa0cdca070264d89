/*
 * Answers whether a user context carries a given claim set to true, returning an already completed
 * task.
 */
using System;
using Ixdalin.MessageBroker.Contracts.Payloads;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleHelpers
{
    internal class ContextClaimsProvider : IContextClaimsProvider
    {
        private readonly ILogger<ContextClaimsProvider> _logger;

        public ContextClaimsProvider(ILogger<ContextClaimsProvider> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<bool> HasClaimAsync(string claimType, UserContext userContext)
        {
            if (string.IsNullOrEmpty(claimType)) throw new ArgumentNullException(nameof(claimType));
            if (userContext is null) throw new ArgumentNullException(nameof(userContext));

            // A claim counts only when its type matches and its value parses as true; bool.Parse
            // runs only for matching types and throws FormatException on values it cannot read as
            // a boolean.
            var hasClaims = userContext.Claims.Any(x => x.Type == claimType && bool.Parse(x.Value));
            return Task.FromResult(hasClaims);
        }
    }
}
