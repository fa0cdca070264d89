/*
 * Contract for one rule that asynchronously acts on a shared CommandRuleContext.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.ContextualCommands.RuleContexts;

namespace Ixdalin.Intrusion.Api.Application.Services.ContextualCommands
{
    public interface ICommandRule
    {
        Task ApplyAsync(CommandRuleContext context);
    }
}
