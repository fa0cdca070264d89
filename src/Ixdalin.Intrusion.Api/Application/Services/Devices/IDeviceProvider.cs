using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Application.Services.Devices
{
    public interface IDeviceProvider
    {
        Task<DeviceQueryResponse> GetAllAsync(DeviceQuery query);

        Task<Device> GetAsync(string deviceId, UserContext userContext);
    }
}
