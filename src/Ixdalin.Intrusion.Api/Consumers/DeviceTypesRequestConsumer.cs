/*
 * Answers broker requests for the list of intrusion device types. Requests that are null, or that
 * name a domain other than "IP", get no reply. Otherwise the provider's device types are mapped
 * with AutoMapper into broker DeviceType payloads and returned in a response without paging
 * information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Api.Application.Services.DeviceTypes;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.Payloads;
using Ixdalin.MessageBroker.Contracts.RequestResponse.DeviceTypes;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class DeviceTypesRequestConsumer : IConsumer<IDeviceTypesRequest>

    {
        private readonly ILogger<DeviceTypesRequestConsumer> _logger;
        private readonly IDeviceTypeProvider _deviceTypeProvider;
        private readonly IMapper _mapper;

        public DeviceTypesRequestConsumer(ILogger<DeviceTypesRequestConsumer> logger, IDeviceTypeProvider deviceTypeProvider, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceTypeProvider = deviceTypeProvider ?? throw new ArgumentNullException(nameof(deviceTypeProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IDeviceTypesRequest> context)
        {
            if (context?.Message is null)
            {
                return;
            }

            IDeviceTypesRequest msg = context.Message;

            // Requests for non-"IP" domains are logged with the correlation id and left
            // unanswered.
            if (msg.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for device types of domain '{1}'!", context.CorrelationId, msg.DomainId);
                return;
            }

            await HandleRequestAsync(context);
        }

        private async Task HandleRequestAsync(ConsumeContext<IDeviceTypesRequest> context)
        {
            // A failure in the provider, the mapping or the reply is logged and then rethrown. The
            // exception therefore still leaves Consume, and the broker pipeline sees the failure.
            try
            {
                IReadOnlyList<Ixdalin.Intrusion.Api.Models.DeviceType> deviceTypes = _deviceTypeProvider.GetDeviceTypes();
                // The collection mapping only succeeds if the AutoMapper configuration defines a
                // map between the model DeviceType and the broker DeviceType.
                IEnumerable<Ixdalin.MessageBroker.Contracts.Payloads.DeviceType> mappedDeviceTypes = _mapper.Map<IEnumerable<Ixdalin.Intrusion.Api.Models.DeviceType>, IEnumerable<Ixdalin.MessageBroker.Contracts.Payloads.DeviceType>>(deviceTypes);
                DeviceTypeResponse response = new DeviceTypeResponse(mappedDeviceTypes);
                await context.RespondAsync(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to handle event types request");
                throw;
            }
        }

        /// <summary>
        /// The paging argument is optional, and this consumer never passes one, so PagingResponse
        /// stays null. The device types are copied into a list at construction.
        /// </summary>
        private class DeviceTypeResponse : IDeviceTypesResponse
        {
            public DeviceTypeResponse(IEnumerable<Ixdalin.MessageBroker.Contracts.Payloads.DeviceType> deviceTypes, PagingResponse response = null)
            {
                DeviceTypes = deviceTypes.ToList();
                PagingResponse = response;
            }

            public IList<Ixdalin.MessageBroker.Contracts.Payloads.DeviceType> DeviceTypes { get; }
            public PagingResponse PagingResponse { get; }
        }
    }
}
