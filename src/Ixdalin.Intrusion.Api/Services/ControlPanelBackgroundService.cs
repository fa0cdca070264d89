/*
 * Keeps live control panel sessions in step with the panel credentials stored in the database.
 * ExecuteAsync repeats a sync pass and then waits the configured delay until the stopping token
 * fires. After that, every session still held by the session repository is disposed. Each pass
 * disconnects sessions whose panel has no credential, replaces sessions whose credential differs,
 * and connects panels that have a credential but no session.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Application.Services.Panels;
using Ixdalin.Intrusion.Sdk.Integration.Configuration;
using Ixdalin.Intrusion.Sdk.Integration.Models;
using Ixdalin.Intrusion.Sdk.Integration.Services.Panels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Services
{
    internal sealed class ControlPanelBackgroundService : BackgroundService
    {
        private readonly TimeSpan _syncDelayTime;
        private readonly ILogger<ControlPanelBackgroundService> _logger;
        private readonly IPanelCredentialService _credentialService;
        private readonly IControlPanelService _panelService;
        private readonly IControlPanelSessionRepository _sessionRepository;

        public ControlPanelBackgroundService(
            ILogger<ControlPanelBackgroundService> logger,
            IPanelCredentialService credentialService,
            IControlPanelService panelService,
            IControlPanelSessionRepository sessionRepository,
            SdkOptions sdkOptions)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _credentialService = credentialService ?? throw new ArgumentNullException(nameof(credentialService));
            _panelService = panelService ?? throw new ArgumentNullException(nameof(panelService));
            _sessionRepository = sessionRepository ?? throw new ArgumentNullException(nameof(sessionRepository));

            // SyncDelayInSeconds sets the pause after each completed pass; for example, 30 gives a
            // 30-second wait.
            _syncDelayTime = TimeSpan.FromSeconds(sdkOptions.SyncDelayInSeconds);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Starting control panel sessions...");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await SyncPanelCredentialsWithRunningSessionsAsync(stoppingToken);
                    await Task.Delay(_syncDelayTime, stoppingToken);
                }
                catch (OperationCanceledException ex) // don't crash the service
                {
                    // When the token fires during a pass or the delay, control reaches this point,
                    // and the loop condition then ends the loop, so shutdown goes on to
                    // StopControlPanelSessions.
                    _logger.LogError(ex, "The control panel thread was canceled");
                }
                catch (Exception ex) // don't crash the service
                {
                    // Any other failure skips the delay, so the next pass starts straight away.
                    _logger.LogError(ex, "Something went totally wrong");
                }
            }

            StopControlPanelSessions();
        }

        private async Task SyncPanelCredentialsWithRunningSessionsAsync(CancellationToken stoppingToken)
        {
            _logger.LogTrace("Syncing panel credentials with running sessions ...");

            var credentials = await _credentialService.GetAllAsync().ToListAsync(stoppingToken);
            // Both lists are snapshots taken once per pass, so sessions connected during this pass
            // are not seen until the next one.
            var sessions = _sessionRepository.GetAllSessions().ToList();

            foreach (var session in sessions)
            {
                stoppingToken.ThrowIfCancellationRequested();

                // update panel session credentials if database credential differs
                var credentialFromDb = credentials.SingleOrDefault(x => x.PanelId == session.Credential.PanelId);

                if (credentialFromDb == null)
                {
                    _logger.LogInformation(
                        "Found session without credential in database for panel {0}", session.Credential.PanelId);
                    _panelService.DisconnectSession(session.SessionId);
                }
                else if (!credentialFromDb.Equals(session.Credential))
                {
                    _logger.LogInformation(
                        "Found session with updated credentials for panel {0}", session.Credential.PanelId);
                    // Whether credentials differ is decided by the credential type's Equals; on a
                    // difference the session is dropped and a new one is opened with the database
                    // credential.
                    _panelService.DisconnectSession(session.SessionId);
                    await _panelService.ConnectToPanelAsync(credentialFromDb);
                }
            }

            // add new panel since new credential exists in database
            var notConnectedCredentials =
                credentials.Where(x => sessions.All(y => y.Credential.PanelId != x.PanelId));

            // Because the session snapshot is used, panels reconnected above still count as
            // connected and are not connected twice. For example, credentials A and B with
            // sessions A and C give a reconnect or nothing for A, a disconnect for C, and a new
            // connection only for B.
            foreach (var credential in notConnectedCredentials)
            {
                stoppingToken.ThrowIfCancellationRequested();
                _logger.LogInformation(
                    "Found credential without session for panel {0}", credential.PanelId);
                await _panelService.ConnectToPanelAsync(credential);
            }
        }

        private void StopControlPanelSessions()
        {
            _logger.LogDebug("Stopping control panel sessions...");

            // Disposal covers whatever the repository holds once the loop has ended.
            var sessions = _sessionRepository.GetAllSessions().ToList();
            foreach (var session in sessions)
            {
                session.Dispose();
            }

            _logger.LogInformation("Control panel sessions stopped.");
        }
    }
}
