/*
 * Contract to run a device query and to fetch one device by id for a user context; Device is the
 * Models type.
 */
using System.Threading.Tasks;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Device = Ixdalin.Intrusion.Api.Models.Device;

namespace Ixdalin.Intrusion.Api.Application.Services.Devices
{
    public interface IDeviceProvider
    {
        Task<DeviceQueryResponse> GetAllAsync(DeviceQuery query);

        Task<Device> GetAsync(string deviceId, UserContext userContext);
    }
}
