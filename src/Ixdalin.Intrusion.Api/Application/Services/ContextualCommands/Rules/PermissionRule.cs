using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;
using Ixdalin.Intrusion.Api.Configuration;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using CommandType = Ixdalin.Intrusion.Api.Models.CommandType;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.Rules
{
    /// <summary>
    ///     A rule implementation for applying permissions to commands.
    /// </summary>
    internal class PermissionRule : ICommandRule
    {
        private readonly RuleHelpers.IContextClaimsProvider _contextClaimsProvider;

        /// <summary>
        ///     Construct an instance of the <see cref="PermissionRule"/>.
        /// </summary>
        /// <param name="contextClaimsProvider">
        ///     An <see cref="RuleHelpers.IContextClaimsProvider"/> to query for the user principal's claims and permissions.
        /// </param>
        public PermissionRule(RuleHelpers.IContextClaimsProvider contextClaimsProvider)
        {
            _contextClaimsProvider = contextClaimsProvider ?? throw new ArgumentNullException(nameof(contextClaimsProvider));
        }

        /// <inheritdoc/>
        public async Task ApplyAsync(CommandRuleContext context)
        {
            // Unlike the other rules, a null context throws here instead of being ignored.
            if (context is null)
                throw new ArgumentNullException(nameof(context));

            // Commands already disallowed keep their earlier reason and are not checked against
            // claims.
            var commands = context.Commands.Where(e => e.CanExecute);

            foreach (var command in commands)
            {
                var claim = GetRequiredClaim(command.CommandType);
                // A claim is queried once for each executable command that requires one. Commands
                // that need no claim are left as they are.
                var denied = (claim != null) && !await _contextClaimsProvider.HasClaimAsync(claim, context.UserContext);
                if (denied)
                {
                    command.SetNotAllowed(ReasonType.PermissionDenied);
                }
            }
        }

        /// <summary>
        ///     Querys the <see cref="CommandPermission"/> against the specified <see cref="CommandType"/>.
        /// </summary>
        /// <param name="commandType">
        ///     The <see cref="CommandType"/> to query for required permissions.
        /// </param>
        /// <returns>
        ///     The claim uri that is required to execute the command.
        /// </returns>
        private static string GetRequiredClaim(CommandType commandType)
        {
            // If the key is missing or the name does not parse as a CommandPermission
            // (case-sensitive), no claim is needed.
            if (!commandType.Properties.TryGetValue("CommandTypePropertiesKeys.RequiredPermissionName", out string permissionName) ||
                !Enum.TryParse(permissionName, out CommandPermission permission))
            {
                // If nothing is specified, assume any authenticated user can execute it.
                return null;
            }

            // IntrusionControl is the only permission that maps to a claim.
            var claim = permission switch
            {
                CommandPermission.IntrusionControl => "http://boschsecurity.com/claims/canissueintrusioncommands",
                _ => null, // Everything else is just allowed.
            };

            return claim;
        }
    }
}
