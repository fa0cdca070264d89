// Stand-in for the ACE database integration (Ixdalin.Intrusion.Ace.Integration): panels, panel types, points,
// areas, panel credentials and the panels enabled for sync are read, on each call, from a JSON data file
// whose path is the "Data Source" of the ACE connection string; UpdateAsync writes the file back.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Ace.Core.Queries;
using Ixdalin.Intrusion.Ace.Integration.Models;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Domain.Common;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Ace.Integration
{
    public static class Constants
    {
        public const string INSYNC = "INSYNC";
        public const string PENDING = "PENDING";
        public const string Reviser = "Ixdalin.Intrusion";
    }
}

namespace Ixdalin.Intrusion.Ace.Integration.Models
{
    public class AcePanel
    {
        /// <summary>
        /// The panel's GUID, which is also its external (RPS) id.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string PanelTypeId { get; set; }

        public string DivisionId { get; set; }

        /// <summary>
        /// The RPS synchronization state.
        /// </summary>
        public string State { get; set; }

        public DateTime? DateUpdated { get; set; }

        public string Reviser { get; set; }
    }

    public class AcePanelType
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class AcePanelPoint
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The point's device type id (IPoint_...).
        /// </summary>
        public string PointType { get; set; }

        public string PanelId { get; set; }

        public string AreaId { get; set; }

        public bool Bypassable { get; set; } = true;
    }

    public class AcePanelArea
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string PanelId { get; set; }
    }

    public class PanelCredential
    {
        public string PanelId { get; set; }

        public string PanelName { get; set; }

        public string PanelDivision { get; set; }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public string PassCode { get; set; }

        /// <summary>
        /// The panel type name (B9512G ...).
        /// </summary>
        public string PanelType { get; set; }
    }
}

namespace Ixdalin.Intrusion.Ace.Integration.Services
{
    public interface IAcePanelService
    {
        /// <summary>
        /// The panels of the divisions, filtered by id, partial name and device type id where these are given.
        /// </summary>
        Task<IEnumerable<AcePanel>> GetAllAsync(string scenarioId, string categoryId, string tagId, IEnumerable<string> divisionIds);

        Task<AcePanel> GetByExternalIdAsync(Guid externalId);

        Task UpdateAsync(AcePanel panel);
    }

    public interface IAcePanelTypeService
    {
        Task<IEnumerable<AcePanelType>> GetAllAsync();
    }

    public interface IAcePanelPointService
    {
        /// <summary>
        /// The points of a panel, filtered by id, partial name and point type where these are given.
        /// </summary>
        Task<IEnumerable<AcePanelPoint>> GetAllAsync(string panelId, string pointId, string pointName, string pointType);

        Task<AcePanelPoint> GetAsync(string pointId);
    }

    public interface IAcePanelAreaService
    {
        /// <summary>
        /// The areas of a panel, filtered by id and area type where these are given.
        /// </summary>
        Task<IEnumerable<AcePanelArea>> GetAllAsync(string panelId, string areaId, string areaTypeId);
    }

    public interface IAcePanelCredentialService
    {
        IAsyncEnumerable<PanelCredential> GetAllPanelCredentialsAsync();
    }

    public interface IAcePanelConfigService
    {
        Task<IEnumerable<Guid>> GetAllEnabledForSyncAsync();
    }

    /// <summary>
    /// The ACE database, kept in a JSON file.
    /// </summary>
    internal class AceDataFile : IAcePanelService, IAcePanelTypeService, IAcePanelPointService, IAcePanelAreaService,
        IAcePanelCredentialService, IAcePanelConfigService
    {
        // ACE areas are all intrusion areas of this one area type.
        private const string AreaTypeId = "IArea";

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
        };

        private static readonly SemaphoreSlim FileLock = new SemaphoreSlim(1, 1);

        private readonly string _path;

        public AceDataFile(IConnectionStringProvider connectionStringProvider)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionStringProvider.GetConnectionString() };
            _path = (string)builder["Data Source"];
        }

        public async Task<IEnumerable<AcePanel>> GetAllAsync(string scenarioId, string categoryId, string tagId, IEnumerable<string> divisionIds)
        {
            var data = await ReadAsync();
            var types = data.PanelTypes.ToDictionary(x => x.Id, x => x.Name);
            return data.Panels.Where(x => divisionIds.Contains(x.DivisionId)
                                          && Matches(x.Id, scenarioId)
                                          && Contains(x.Name, categoryId)
                                          && (tagId == null || (types.TryGetValue(x.PanelTypeId, out var name) && $"IPanel_{name}" == tagId)))
                .ToList();
        }

        public async Task<AcePanel> GetByExternalIdAsync(Guid externalId)
        {
            return (await ReadAsync()).Panels.FirstOrDefault(x => Guid.TryParse(x.Id, out var id) && id == externalId);
        }

        public async Task UpdateAsync(AcePanel panel)
        {
            await FileLock.WaitAsync();
            try
            {
                var data = await LoadAsync();
                var index = data.Panels.FindIndex(x => x.Id == panel.Id);
                data.Panels[index] = panel;
                await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(data, JsonOptions));
            }
            finally
            {
                FileLock.Release();
            }
        }

        public async Task<IEnumerable<AcePanelType>> GetAllAsync()
        {
            return (await ReadAsync()).PanelTypes;
        }

        public async Task<IEnumerable<AcePanelPoint>> GetAllAsync(string panelId, string pointId, string pointName, string pointType)
        {
            return (await ReadAsync()).Points
                .Where(x => x.PanelId == panelId && Matches(x.Id, pointId) && Contains(x.Name, pointName) && Matches(x.PointType, pointType))
                .ToList();
        }

        public async Task<AcePanelPoint> GetAsync(string pointId)
        {
            return (await ReadAsync()).Points.FirstOrDefault(x => x.Id == pointId);
        }

        async Task<IEnumerable<AcePanelArea>> IAcePanelAreaService.GetAllAsync(string panelId, string areaId, string areaTypeId)
        {
            return (await ReadAsync()).Areas
                .Where(x => x.PanelId == panelId && Matches(x.Id, areaId) && Matches(AreaTypeId, areaTypeId))
                .ToList();
        }

        public async IAsyncEnumerable<PanelCredential> GetAllPanelCredentialsAsync()
        {
            var data = await ReadAsync();
            foreach (var credential in data.Credentials)
            {
                var panel = data.Panels.FirstOrDefault(x => x.Id == credential.PanelId);
                if (panel != null)
                {
                    credential.PanelName = panel.Name;
                    credential.PanelDivision = panel.DivisionId;
                    credential.PanelType = data.PanelTypes.FirstOrDefault(x => x.Id == panel.PanelTypeId)?.Name;
                    yield return credential;
                }
            }
        }

        public async Task<IEnumerable<Guid>> GetAllEnabledForSyncAsync()
        {
            return (await ReadAsync()).PanelsEnabledForSync;
        }

        private static bool Matches(string value, string filter) => filter == null || value == filter;

        private static bool Contains(string value, string filter) =>
            filter == null || (value?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false);

        private async Task<Data> ReadAsync()
        {
            await FileLock.WaitAsync();
            try
            {
                return await LoadAsync();
            }
            finally
            {
                FileLock.Release();
            }
        }

        private async Task<Data> LoadAsync() => JsonSerializer.Deserialize<Data>(await File.ReadAllTextAsync(_path), JsonOptions);

        private class Data
        {
            public List<AcePanelType> PanelTypes { get; set; } = new List<AcePanelType>();

            public List<AcePanel> Panels { get; set; } = new List<AcePanel>();

            public List<AcePanelPoint> Points { get; set; } = new List<AcePanelPoint>();

            public List<AcePanelArea> Areas { get; set; } = new List<AcePanelArea>();

            public List<PanelCredential> Credentials { get; set; } = new List<PanelCredential>();

            public List<Guid> PanelsEnabledForSync { get; set; } = new List<Guid>();
        }
    }
}

namespace Ixdalin.Intrusion.Ace.Integration.Synchronizer
{
    /// <summary>
    /// Synchronizes ACE with RPS.
    /// </summary>
    public interface IAceSynchronizer
    {
        Task ImportAsync(CancellationToken cancellationToken);

        Task ExportAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Marks the panels enabled for sync as of unknown state while RPS cannot be reached.
        /// </summary>
        Task SignalOfflineAsync(CancellationToken cancellationToken);
    }

    internal class AceSynchronizer : IAceSynchronizer
    {
        private readonly ILogger<AceSynchronizer> _logger;
        private readonly IPanelsEnabledService _panelsEnabledService;
        private readonly IPanelStateService _panelStateService;

        public AceSynchronizer(ILogger<AceSynchronizer> logger, IPanelsEnabledService panelsEnabledService, IPanelStateService panelStateService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _panelsEnabledService = panelsEnabledService ?? throw new ArgumentNullException(nameof(panelsEnabledService));
            _panelStateService = panelStateService ?? throw new ArgumentNullException(nameof(panelStateService));
        }

        public Task ImportAsync(CancellationToken cancellationToken)
        {
            _logger.LogDebug("Importing RPS panel data into ACE");
            return Task.CompletedTask;
        }

        public Task ExportAsync(CancellationToken cancellationToken)
        {
            _logger.LogDebug("Exporting ACE panel data to RPS");
            return Task.CompletedTask;
        }

        public async Task SignalOfflineAsync(CancellationToken cancellationToken)
        {
            foreach (var panelId in await _panelsEnabledService.GetAllAsync())
            {
                await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Unknown);
            }
        }
    }
}

namespace Ixdalin.Intrusion.Ace.Integration.Infrastructure.AutofacModules
{
    public class AceIntegrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AceDataFile>().AsImplementedInterfaces();
            builder.RegisterType<Synchronizer.AceSynchronizer>().As<Synchronizer.IAceSynchronizer>();
        }
    }
}
