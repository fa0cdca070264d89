using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Option class to query for devices.
    /// </summary>
    public class DeviceQuery : PagedQuery
    {
        /// <summary>
        /// Instantiates a new <see cref="DeviceQuery"/>.
        /// </summary>
        /// <param name="userContext">The user context.</param>
        /// <param name="deviceId">The device id to search for.</param>
        /// <param name="deviceName">The device name to search for.</param>
        /// <param name="deviceTypeId">The device type id to filter by.</param>
        /// <param name="skip">The amount of values to skip.</param>
        /// <param name="take">The amount of values to return.</param>
        public DeviceQuery(UserContext userContext, string deviceId = null, string deviceName = null,
            string deviceTypeId = null, int? skip = null, int? take = null) : base(skip, take)
        {
            // Filters are stored as given, null included. The base constructor has already applied
            // the paging defaults (skip 0, take 1000).
            DeviceId = deviceId;
            DeviceName = deviceName;
            DeviceTypeId = deviceTypeId;
            // A null userContext throws. The id, name and type filters and the paging values are
            // optional.
            UserContext = userContext ?? throw new System.ArgumentNullException(nameof(userContext));
        }

        /// <summary>
        /// Gets the device id to search for.
        /// </summary>
        public string DeviceId { get; }

        /// <summary>
        /// Gets the device name to search for.
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// Gets the device type id filter.
        /// </summary>
        public string DeviceTypeId { get; }

        /// <summary>
        /// Gets the user context.
        /// </summary>
        public UserContext UserContext { get; }
    }
}
