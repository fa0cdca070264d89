/*
 * Holds the user context and the candidate commands that rules inspect and change, and offers bulk
 * helpers that mark commands allowed or not allowed, optionally filtered by command type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Api.Models.ContextualCommands;
using Ixdalin.MessageBroker.Contracts.Payloads;
using CommandType = Ixdalin.Intrusion.Api.Models.CommandType;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts
{
    public abstract class CommandRuleContext
    {
        protected CommandRuleContext(UserContext userContext, IEnumerable<CommandInfo> commands)
        {
            Commands = commands ?? throw new ArgumentNullException(nameof(commands));
            UserContext = userContext ?? throw new ArgumentNullException(nameof(userContext));
        }

        public UserContext UserContext { get; }
        public IEnumerable<CommandInfo> Commands { get; }

        /// <summary>
        /// True when no command can execute; also true for an empty command sequence.
        /// </summary>
        public bool AllNotExecutable => Commands.All(e => e.CanExecute == false);

        /// <summary>
        /// A null selector applies the change to every command; otherwise only commands whose type
        /// the selector accepts are marked.
        /// </summary>
        public void SetNotAllowed(ReasonType reasonType, Func<CommandType, bool> selector = null)
        {
            // Passing ReasonType.Allowed throws InvalidOperationException; any other reason is
            // applied as given.
            if (reasonType == ReasonType.Allowed) throw new InvalidOperationException("'ReasonType.Allowed' is valid for 'NotAllowed'");

            foreach (var command in Commands)
            {
                if (selector is null || selector.Invoke(command.CommandType))
                {
                    command.SetNotAllowed(reasonType);
                }
            }
        }

        /// <summary>
        /// Same selector rule as SetNotAllowed: a null selector marks every command allowed.
        /// </summary>
        public void SetAllowed(Func<CommandType, bool> selector = null)
        {
            foreach (var command in Commands)
            {
                if (selector is null || selector.Invoke(command.CommandType))
                {
                    command.SetAllowed();
                }
            }
        }
    }
}
