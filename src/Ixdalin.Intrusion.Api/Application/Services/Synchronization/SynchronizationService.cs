/*
 * Runs one synchronization pass between the RPS and ACE sides. When the RPS synchronizer is not
 * ready, the ACE side is signalled offline and nothing is imported or exported. Otherwise four
 * steps run strictly one after another, each awaited before the next begins, all with the caller's
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using Ixdalin.Intrusion.Ace.Integration.Synchronizer;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Application.Services.Synchronization
{
    public class SynchronizationService : ISynchronizationService
    {
        private readonly ILogger<SynchronizationService> _logger;
        private readonly IRpsSynchronizer _rpsSynchronizer;
        private readonly IAceSynchronizer _aceSynchronizer;

        public SynchronizationService(
            ILogger<SynchronizationService> logger,
            IRpsSynchronizer rpsSynchronizer,
            IAceSynchronizer aceSynchronizer)
        {
            _logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            _rpsSynchronizer = rpsSynchronizer ?? throw new System.ArgumentNullException(nameof(rpsSynchronizer));
            _aceSynchronizer = aceSynchronizer ?? throw new System.ArgumentNullException(nameof(aceSynchronizer));
        }

        public async Task SynchronizeAsync(CancellationToken cancellationToken)
        {
            if (!_rpsSynchronizer.IsReady)
            {
                _logger.LogInformation("RPS-API backend is not available ...");
                await _aceSynchronizer.SignalOfflineAsync(cancellationToken);
                return;
            }

            // The order is RPS import, ACE export, ACE import, then RPS export. An exception in
            // any step skips all the steps after it.
            await _rpsSynchronizer.ImportAsync(cancellationToken);
            await _aceSynchronizer.ExportAsync(cancellationToken);
            await _aceSynchronizer.ImportAsync(cancellationToken);
            await _rpsSynchronizer.ExportAsync(cancellationToken);
        }
    }
}
