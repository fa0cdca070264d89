// Stand-in for the panel SDK integration (Ixdalin.Intrusion.Sdk.Integration). The panels are a device that is
// stood in for: no panel is dialled. Connecting opens a session and publishes, through the service's own
// publishers, the panel ONLINE with its points and areas in their resting states; disconnecting publishes
// OFFLINE. The command handler answers for the devices of connected panels and publishes the new states.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Sdk.Integration.CommandHandlers;
using Ixdalin.Intrusion.Sdk.Integration.Models;
using Ixdalin.Intrusion.Sdk.Integration.Services.Panels;
using EventSpecification = Ixdalin.MessageBroker.Contracts.Payloads.EventSpecification;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Sdk.Integration.Configuration
{
    public class SdkOptions
    {
        /// <summary>
        /// Seconds between two comparisons of the panel credentials with the running sessions.
        /// </summary>
        public int SyncDelayInSeconds { get; set; } = 30;
    }
}

namespace Ixdalin.Intrusion.Sdk.Integration.Models
{
    /// <summary>
    /// An event type that the panels raise.
    /// </summary>
    public class EventType
    {
        public EventType(string id, string domainId, string name, string description = null,
            IEnumerable<string> tags = null, IEnumerable<string> transientTypes = null,
            IDictionary<string, string> properties = null, IList<string> categories = null)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            DomainId = domainId ?? throw new ArgumentNullException(nameof(domainId));
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Description = description;
            Tags = tags?.ToList() ?? new List<string>();
            TransientTypes = transientTypes?.ToList() ?? new List<string>();
            Properties = properties ?? new Dictionary<string, string>();
            Categories = categories ?? new List<string>();
        }

        public string Id { get; }

        public string DomainId { get; }

        public string Name { get; }

        public string Description { get; }

        public IList<string> Tags { get; }

        public IList<string> TransientTypes { get; }

        public IDictionary<string, string> Properties { get; }

        public IList<string> Categories { get; }
    }

    /// <summary>
    /// What it takes to connect to a panel; two credentials are equal when all their values are.
    /// </summary>
    public record PanelCredential(string PanelId, string PanelName, string PanelDivision, string IpAddress, int Port, string PassCode, string ProductId);
}

namespace Ixdalin.Intrusion.Sdk.Integration.Services.EventTypes
{
    public interface IEventTypeProvider
    {
        EventType GetEventType(string eventTypeId);

        IReadOnlyList<EventType> GetEventTypes();
    }
}

namespace Ixdalin.Intrusion.Sdk.Integration.Services.Panels
{
    public interface IControlPanelSession : IDisposable
    {
        Guid SessionId { get; }

        PanelCredential Credential { get; }
    }

    public interface IControlPanelSessionRepository
    {
        IEnumerable<IControlPanelSession> GetAllSessions();
    }

    public interface IControlPanelService
    {
        Task ConnectToPanelAsync(PanelCredential credential);

        void DisconnectSession(Guid sessionId);
    }

    internal class ControlPanelSessionRepository : IControlPanelSessionRepository
    {
        private readonly ConcurrentDictionary<Guid, ControlPanelSession> _sessions = new ConcurrentDictionary<Guid, ControlPanelSession>();

        public IEnumerable<IControlPanelSession> GetAllSessions() => _sessions.Values.ToList();

        public ControlPanelSession Open(PanelCredential credential)
        {
            var session = new ControlPanelSession(credential, this);
            _sessions[session.SessionId] = session;
            return session;
        }

        public ControlPanelSession Find(Guid sessionId) => _sessions.TryGetValue(sessionId, out var session) ? session : null;

        public ControlPanelSession FindByPanel(string panelId) => _sessions.Values.FirstOrDefault(x => x.Credential.PanelId == panelId);

        public void Remove(Guid sessionId) => _sessions.TryRemove(sessionId, out _);
    }

    internal class ControlPanelSession : IControlPanelSession
    {
        private readonly ControlPanelSessionRepository _repository;

        public ControlPanelSession(PanelCredential credential, ControlPanelSessionRepository repository)
        {
            Credential = credential;
            _repository = repository;
        }

        public Guid SessionId { get; } = Guid.NewGuid();

        public PanelCredential Credential { get; }

        public void Dispose() => _repository.Remove(SessionId);
    }

    internal class ControlPanelService : IControlPanelService
    {
        private readonly ILogger<ControlPanelService> _logger;
        private readonly ControlPanelSessionRepository _sessions;
        private readonly IStatePublisher _statePublisher;
        private readonly IEventPublisher _eventPublisher;
        private readonly IAcePanelPointService _pointService;
        private readonly IAcePanelAreaService _areaService;

        public ControlPanelService(ILogger<ControlPanelService> logger, ControlPanelSessionRepository sessions,
            IStatePublisher statePublisher, IEventPublisher eventPublisher, IAcePanelPointService pointService, IAcePanelAreaService areaService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _sessions = sessions ?? throw new ArgumentNullException(nameof(sessions));
            _statePublisher = statePublisher ?? throw new ArgumentNullException(nameof(statePublisher));
            _eventPublisher = eventPublisher ?? throw new ArgumentNullException(nameof(eventPublisher));
            _pointService = pointService ?? throw new ArgumentNullException(nameof(pointService));
            _areaService = areaService ?? throw new ArgumentNullException(nameof(areaService));
        }

        public async Task ConnectToPanelAsync(PanelCredential credential)
        {
            var session = _sessions.Open(credential);
            _logger.LogInformation("Session {0} opened to panel {1} ({2}:{3})", session.SessionId, credential.PanelId, credential.IpAddress, credential.Port);

            var division = credential.PanelDivision;
            await Publish(credential.PanelId, division, "CONNECTION", "ONLINE");
            foreach (var point in await _pointService.GetAllAsync(credential.PanelId, null, null, null))
            {
                await Publish(point.Id, division, "INTRUSION_POINT_FAULTED", "NORMAL");
            }

            foreach (var area in await _areaService.GetAllAsync(credential.PanelId, null, null))
            {
                await _statePublisher.PublishAsync(new StateChangedEvent(area.Id, division,
                    new Dictionary<string, string> { ["INTRUSION_AREA"] = "AREA_DISARMED", ["INTRUSION_AREA_READY_TO_ARM"] = "READY" }));
            }

            await _eventPublisher.PublishAsync(new EventSpecification("IPANEL.ST.CON.ONLINE", credential.PanelId, division));
        }

        public void DisconnectSession(Guid sessionId)
        {
            var session = _sessions.Find(sessionId);
            if (session == null)
            {
                return;
            }

            session.Dispose();
            var credential = session.Credential;
            _logger.LogInformation("Session {0} to panel {1} closed", sessionId, credential.PanelId);
            Publish(credential.PanelId, credential.PanelDivision, "CONNECTION", "OFFLINE").GetAwaiter().GetResult();
            _eventPublisher.PublishAsync(new EventSpecification("IPANEL.ST.CON.OFFLINE", credential.PanelId, credential.PanelDivision))
                .GetAwaiter().GetResult();
        }

        private Task Publish(string sourceId, string divisionId, string stateType, string value) =>
            _statePublisher.PublishAsync(new StateChangedEvent(sourceId, divisionId, new Dictionary<string, string> { [stateType] = value }));
    }
}

namespace Ixdalin.Intrusion.Sdk.Integration.CommandHandlers
{
    public class CommandHandlerResult
    {
        private CommandHandlerResult(bool success, bool isNotFound, int errorCode, string message)
        {
            Success = success;
            IsNotFound = isNotFound;
            ErrorCode = errorCode;
            Message = message;
        }

        public bool Success { get; }

        public bool IsNotFound { get; }

        public int ErrorCode { get; }

        public string Message { get; }

        public static CommandHandlerResult Ok() => new CommandHandlerResult(true, false, 0, null);

        public static CommandHandlerResult NotFound(string message) => new CommandHandlerResult(false, true, 404, message);

        public static CommandHandlerResult Error(int errorCode, string message) => new CommandHandlerResult(false, false, errorCode, message);
    }

    /// <summary>
    /// Executes commands on panels, points and areas; answers <c>null</c> for command types it does not handle.
    /// </summary>
    public interface ICommandHandler
    {
        Task<CommandHandlerResult> HandleCommandAsync(string commandTypeId, string deviceId);

        Task<IEnumerable<CommandHandlerResult>> HandleCommandAsync(string commandTypeId, IEnumerable<string> deviceIds);
    }

    internal class PanelCommandHandler : ICommandHandler
    {
        // Command type -> device kind it runs on, and the state it sets (none for a null state type).
        private static readonly Dictionary<string, (string Kind, string StateType, string Value)> Commands =
            new Dictionary<string, (string, string, string)>
            {
                ["IPanel_SyncTime"] = ("panel", null, null),
                ["IPoint_Bypass"] = ("point", "INTRUSION_POINT_FAULTED", "BYPASSED"),
                ["IPoint_UnBypass"] = ("point", "INTRUSION_POINT_FAULTED", "NORMAL"),
                ["IArea_Active_Bell"] = ("area", null, null),
                ["IArea_Silence_Bell"] = ("area", null, null),
                ["IArea_Reset_Sensors"] = ("area", null, null),
                ["IArea_ArmDisarm_All_On_Instant"] = ("area", "INTRUSION_AREA", "ALL_ON_INSTANT_ARMED"),
                ["IArea_ArmDisarm_All_On_Delay"] = ("area", "INTRUSION_AREA", "ALL_ON_EXIT_DELAY"),
                ["IArea_ArmDisarm_Part_On_Instant"] = ("area", "INTRUSION_AREA", "PART_ON_INSTANT"),
                ["IArea_ArmDisarm_Part_On_Delay"] = ("area", "INTRUSION_AREA", "PART_ON_EXIT_DELAY"),
                ["IArea_ArmDisarm_Disarm_Area"] = ("area", "INTRUSION_AREA", "AREA_DISARMED"),
            };

        private readonly ControlPanelSessionRepository _sessions;
        private readonly IStatePublisher _statePublisher;
        private readonly IAcePanelPointService _pointService;
        private readonly IAcePanelAreaService _areaService;

        public PanelCommandHandler(ControlPanelSessionRepository sessions, IStatePublisher statePublisher,
            IAcePanelPointService pointService, IAcePanelAreaService areaService)
        {
            _sessions = sessions ?? throw new ArgumentNullException(nameof(sessions));
            _statePublisher = statePublisher ?? throw new ArgumentNullException(nameof(statePublisher));
            _pointService = pointService ?? throw new ArgumentNullException(nameof(pointService));
            _areaService = areaService ?? throw new ArgumentNullException(nameof(areaService));
        }

        public async Task<CommandHandlerResult> HandleCommandAsync(string commandTypeId, string deviceId)
        {
            if (!Commands.TryGetValue(commandTypeId, out var command))
            {
                return null;
            }

            var (kind, session) = await FindDeviceAsync(deviceId);
            if (session == null)
            {
                return CommandHandlerResult.NotFound($"Device {deviceId} is not on a connected panel");
            }

            if (kind != command.Kind)
            {
                return CommandHandlerResult.Error(400, $"Command {commandTypeId} is not valid for the {kind} {deviceId}");
            }

            if (command.StateType != null)
            {
                await _statePublisher.PublishAsync(new StateChangedEvent(deviceId, session.Credential.PanelDivision,
                    new Dictionary<string, string> { [command.StateType] = command.Value }));
            }

            return CommandHandlerResult.Ok();
        }

        public async Task<IEnumerable<CommandHandlerResult>> HandleCommandAsync(string commandTypeId, IEnumerable<string> deviceIds)
        {
            if (!Commands.ContainsKey(commandTypeId))
            {
                return null;
            }

            var results = new List<CommandHandlerResult>();
            foreach (var deviceId in deviceIds)
            {
                results.Add(await HandleCommandAsync(commandTypeId, deviceId));
            }

            return results;
        }

        private async Task<(string Kind, IControlPanelSession Session)> FindDeviceAsync(string deviceId)
        {
            foreach (var session in _sessions.GetAllSessions())
            {
                var panelId = session.Credential.PanelId;
                if (panelId == deviceId)
                {
                    return ("panel", session);
                }

                if ((await _pointService.GetAllAsync(panelId, deviceId, null, null)).Any())
                {
                    return ("point", session);
                }

                if ((await _areaService.GetAllAsync(panelId, deviceId, null)).Any())
                {
                    return ("area", session);
                }
            }

            return (null, null);
        }
    }
}

namespace Ixdalin.Intrusion.Sdk.Integration.Infrastructure.AutofacModules
{
    public class SdkIntegrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ControlPanelSessionRepository>().AsSelf().As<IControlPanelSessionRepository>().SingleInstance();
            builder.RegisterType<ControlPanelService>().As<IControlPanelService>();
            builder.RegisterType<PanelCommandHandler>().As<ICommandHandler>();
        }
    }
}
