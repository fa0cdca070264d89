/*
 * Runs synchronization as a repeating hosted background loop. Each pass opens a new Autofac
 * lifetime scope, resolves the synchronization service from it, runs it, and disposes the scope
 * when the pass ends. Exceptions are logged rather than ending the loop. The loop then waits the
 * configured delay in seconds before the next pass.
 */
using Autofac;
using Ixdalin.Intrusion.Api.Application.Services.Synchronization;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Services
{
    internal sealed class SynchronizationBackgroundService : BackgroundService
    {
        private readonly ILogger<SynchronizationBackgroundService> _logger;
        private readonly ILifetimeScope _lifetimeScope;
        private readonly IOptions<RpsApiOptions> _options;

        public SynchronizationBackgroundService(ILogger<SynchronizationBackgroundService> logger, 
            ILifetimeScope lifetimeScope, IOptions<RpsApiOptions> options)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _lifetimeScope = lifetimeScope ?? throw new ArgumentNullException(nameof(lifetimeScope));
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Yields first so the host's startup gets control back before the first
            // synchronization runs.
            await Task.Yield();

            while (!cancellationToken.IsCancellationRequested)
            {
                // Times the whole pass, failed passes included, for the completion log line.
                var executionWatch = Stopwatch.StartNew();

                try
                {
                    await using var scope = _lifetimeScope.BeginLifetimeScope();
                    var synchronizationService = scope.Resolve<ISynchronizationService>();

                    if (synchronizationService is not null)
                    {
                        _logger.LogDebug("Starting new synchronization ...");
                        await synchronizationService.SynchronizeAsync(cancellationToken);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Synchronization failure");
                }
                finally
                {
                    executionWatch.Stop();
                }

                _logger.LogDebug($"Synchronization done, next synchronization will start in {_options.Value.PanelSyncDelay} seconds (took: {executionWatch.Elapsed.TotalSeconds} seconds)");
                // Stops before the delay if shutdown was requested during the pass.
                if (cancellationToken.IsCancellationRequested)
                    break;
                // The wait starts after a pass finishes, so passes begin run time plus delay
                // apart. For example, 12 seconds of work and a delay of 30 give 42 seconds.
                await Task.Delay(TimeSpan.FromSeconds(_options.Value.PanelSyncDelay), cancellationToken);
            }
        }
    }
}
