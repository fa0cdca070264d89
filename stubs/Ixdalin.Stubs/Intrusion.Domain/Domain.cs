// Stand-in for the intrusion domain library (Ixdalin.Intrusion.Domain): the interfaces that the service
// implements for the integrations, and the types they exchange.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    /// New state values of one device or area.
    /// </summary>
    public class StateChangedEvent
    {
        public StateChangedEvent(string sourceId, string sourceDivisionId, IDictionary<string, string> states)
        {
            SourceId = sourceId ?? throw new ArgumentNullException(nameof(sourceId));
            SourceDivisionId = sourceDivisionId;
            States = states ?? throw new ArgumentNullException(nameof(states));
        }

        public string SourceId { get; }

        public string SourceDivisionId { get; }

        /// <summary>
        /// State type id to state value.
        /// </summary>
        public IDictionary<string, string> States { get; }
    }

    public interface IStatePublisher
    {
        Task PublishAsync(StateChangedEvent ev);
    }

    public interface IEventPublisher
    {
        Task PublishAsync(EventSpecification eventSpecification, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The synchronization state of a panel with RPS.
    /// </summary>
    public enum PanelStates
    {
        Unknown,
        Pending,
        InSync,
    }

    public interface IPanelStateService
    {
        Task<PanelStates> GetPanelStateAsync(Guid panelId);

        Task SetPanelStateAsync(Guid panelId, PanelStates newState);
    }

    public interface IPanelsEnabledService
    {
        Task<IEnumerable<Guid>> GetAllAsync();
    }

    public interface IIntrusionRepository
    {
    }
}

namespace Ixdalin.Intrusion.Domain.Exceptions
{
    public class IntrusionDomainException : Exception
    {
        public IntrusionDomainException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Ixdalin.Intrusion.Infrastructure.CardholderSync
{
    /// <summary>
    /// Stand-in for the cardholder synchronization database context (registered, not used by this service).
    /// </summary>
    public class IntrusionContext
    {
    }
}

namespace Ixdalin.Intrusion.Infrastructure.CardholderSync.Repositories
{
    /// <summary>
    /// Stand-in for the cardholder synchronization repository (registered, not used by this service).
    /// </summary>
    public class IntrusionRepository : Ixdalin.Intrusion.Domain.Common.IIntrusionRepository
    {
    }
}
