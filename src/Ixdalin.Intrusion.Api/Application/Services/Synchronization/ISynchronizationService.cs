using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Services.Synchronization
{
    /// <summary>
    /// Service to synchronize data with RPS
    /// </summary>
    public interface ISynchronizationService
    {
        /// <summary>
        /// Synchronize with RPS
        /// </summary>
        /// <returns>Synchronize task</returns>
        Task SynchronizeAsync(CancellationToken token);
    }
}
