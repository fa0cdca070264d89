/*
 * Contract for listing all device types and for looking one up by its string id.
 */
using System.Collections.Generic;
using Ixdalin.Intrusion.Api.Models;

namespace Ixdalin.Intrusion.Api.Application.Services.DeviceTypes
{
    public interface IDeviceTypeProvider
    {
        IReadOnlyList<DeviceType> GetDeviceTypes();

        DeviceType GetDeviceType(string deviceTypeId);
    }
}
