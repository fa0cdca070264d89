// Stand-in for the RPS (remote programming) API client and integration (Ixdalin.Intrusion.Rps.Client,
// Ixdalin.Intrusion.Rps.Integration): a small client over real HTTP (a token from the endpoint's authority
// URL, then the scheduled tasks), the endpoint settings, and the synchronizer that marks the panels enabled
// for sync Pending, reads the RPS tasks, then marks them InSync.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Client.Models;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;

namespace Ixdalin.Intrusion.Rps.Client.Models
{
    public class TasksGetResponseModel
    {
        public IList<TaskStatusModel> Tasks { get; set; } = new List<TaskStatusModel>();
    }

    public class TaskStatusModel
    {
        public string Id { get; set; }

        public string State { get; set; }
    }
}

namespace Ixdalin.Intrusion.Rps.Client
{
    public class RpsApiClientConfiguration
    {
        public Func<Task<string>> AccessTokenProvider { get; set; }
    }

    public interface IScheduledTasks
    {
        Task<TasksGetResponseModel> GetAllTaskStatusAsync();
    }

    public interface IRpsApiClient : IDisposable
    {
        IScheduledTasks ScheduledTasks { get; }
    }

    public interface IRpsApiClientFactory
    {
        Task<IRpsApiClient> CreateAsync(Uri baseUri, Action<RpsApiClientConfiguration> configure);
    }

    /// <summary>
    /// Gets an access token for a user from the RPS-API authority.
    /// </summary>
    public class RpsApiClientTokenProvider
    {
        private readonly Uri _tokenEndpoint;

        public RpsApiClientTokenProvider(Uri tokenEndpoint)
        {
            _tokenEndpoint = tokenEndpoint ?? throw new ArgumentNullException(nameof(tokenEndpoint));
        }

        public async Task<string> GetTokenAsync(string userName, string password)
        {
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["username"] = userName,
                ["password"] = password,
            });
            using var response = await RpsHttp.Client.PostAsync(_tokenEndpoint, content);
            await RpsHttp.EnsureSuccessAsync(response);
            return (await response.Content.ReadFromJsonAsync<Dictionary<string, object>>())["access_token"].ToString();
        }
    }

    internal static class RpsHttp
    {
        public static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// 401 becomes a <see cref="SecurityException"/>, any other failure status an <see cref="HttpOperationException"/>.
        /// </summary>
        public static async Task EnsureSuccessAsync(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new SecurityException($"RPS-API refused the credentials ({response.RequestMessage?.RequestUri})");
            }

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpOperationException($"RPS-API answered {(int)response.StatusCode} ({response.RequestMessage?.RequestUri})")
                {
                    Request = new HttpRequestMessageWrapper(response.RequestMessage, null),
                    Response = new HttpResponseMessageWrapper(response, content),
                };
            }
        }
    }

    internal class RpsApiClientFactory : IRpsApiClientFactory
    {
        public Task<IRpsApiClient> CreateAsync(Uri baseUri, Action<RpsApiClientConfiguration> configure)
        {
            var configuration = new RpsApiClientConfiguration();
            configure(configuration);
            return Task.FromResult<IRpsApiClient>(new RpsApiClient(baseUri, configuration));
        }

        private class RpsApiClient : IRpsApiClient, IScheduledTasks
        {
            private readonly Uri _baseUri;
            private readonly RpsApiClientConfiguration _configuration;

            public RpsApiClient(Uri baseUri, RpsApiClientConfiguration configuration)
            {
                _baseUri = baseUri;
                _configuration = configuration;
            }

            public IScheduledTasks ScheduledTasks => this;

            public async Task<TasksGetResponseModel> GetAllTaskStatusAsync()
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_baseUri, "api/tasks"));
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _configuration.AccessTokenProvider());
                using var response = await RpsHttp.Client.SendAsync(request);
                await RpsHttp.EnsureSuccessAsync(response);
                return await response.Content.ReadFromJsonAsync<TasksGetResponseModel>();
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace Ixdalin.Intrusion.Rps.Integration.Configuration
{
    public class RpsApiOptions
    {
        /// <summary>
        /// Seconds between two synchronizations.
        /// </summary>
        public int PanelSyncDelay { get; set; } = 60;
    }

    /// <summary>
    /// Where the RPS-API is and who to log in as.
    /// </summary>
    public class RpsApiEndpoint
    {
        /// <summary>
        /// No endpoint configured.
        /// </summary>
        public static readonly RpsApiEndpoint Default = new RpsApiEndpoint(string.Empty, string.Empty, string.Empty);

        public RpsApiEndpoint(string address, string userName, string password)
        {
            Address = address;
            UserName = userName;
            Password = password;
        }

        public string Address { get; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The token endpoint of the RPS-API.
        /// </summary>
        public string AuthorityUrl => string.IsNullOrEmpty(Address) ? null : $"{Address.TrimEnd('/')}/connect/token";
    }
}

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    public interface IRpsSynchronizer
    {
        /// <summary>
        /// Whether an RPS-API endpoint is configured.
        /// </summary>
        bool IsReady { get; }

        Task ImportAsync(CancellationToken cancellationToken);

        Task ExportAsync(CancellationToken cancellationToken);
    }

    internal class RpsSynchronizer : IRpsSynchronizer
    {
        private readonly ILogger<RpsSynchronizer> _logger;
        private readonly RpsApiEndpoint _endpoint;
        private readonly Lazy<IRpsApiClient> _client;
        private readonly IPanelsEnabledService _panelsEnabledService;
        private readonly IPanelStateService _panelStateService;

        public RpsSynchronizer(ILogger<RpsSynchronizer> logger, RpsApiEndpoint endpoint, Lazy<IRpsApiClient> client,
            IPanelsEnabledService panelsEnabledService, IPanelStateService panelStateService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _panelsEnabledService = panelsEnabledService ?? throw new ArgumentNullException(nameof(panelsEnabledService));
            _panelStateService = panelStateService ?? throw new ArgumentNullException(nameof(panelStateService));
        }

        public bool IsReady => !string.IsNullOrEmpty(_endpoint.Address);

        public async Task ImportAsync(CancellationToken cancellationToken)
        {
            var panelIds = (await _panelsEnabledService.GetAllAsync()).ToList();
            foreach (var panelId in panelIds)
            {
                await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Pending);
            }

            var tasks = await _client.Value.ScheduledTasks.GetAllTaskStatusAsync();
            _logger.LogDebug("Read {0} RPS tasks from {1}", tasks.Tasks.Count, _endpoint.Address);

            foreach (var panelId in panelIds)
            {
                await _panelStateService.SetPanelStateAsync(panelId, PanelStates.InSync);
            }
        }

        public Task ExportAsync(CancellationToken cancellationToken)
        {
            _logger.LogDebug("Exporting panel data to RPS");
            return Task.CompletedTask;
        }
    }
}

namespace Ixdalin.Intrusion.Rps.Integration.Infrastructure.AutofacModules
{
    public class RpsIntegrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RpsApiClientFactory>().As<IRpsApiClientFactory>();
            builder.RegisterType<Synchronizer.RpsSynchronizer>().As<Synchronizer.IRpsSynchronizer>();
        }
    }
}
