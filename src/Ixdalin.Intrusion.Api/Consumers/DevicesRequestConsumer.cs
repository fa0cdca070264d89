/*
 * Answers broker requests for intrusion devices. It drops null messages and ignores domains other
 * than "IP". Otherwise it maps the request to a DeviceQuery, lets the device provider run the
 * query, and maps the DeviceQueryResponse back to the broker response contract before replying.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Api.Application.Services.Devices;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Devices;
using MassTransit;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Api.Consumers
{
    internal class DevicesRequestConsumer : IConsumer<IDevicesRequest>
    {
        private readonly ILogger<DevicesRequestConsumer> _logger;
        private readonly IDeviceProvider _deviceProvider;
        private readonly IMapper _mapper;

        public DevicesRequestConsumer(ILogger<DevicesRequestConsumer> logger, IDeviceProvider deviceProvider, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceProvider = deviceProvider ?? throw new ArgumentNullException(nameof(deviceProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IDevicesRequest> context)
        {
            if (context?.Message is null)
            {
                return;
            }

            IDevicesRequest msg = context.Message;

            // Requests for other domains are logged with the correlation id and receive no reply.
            if (msg.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for devices of domain '{1}'!", context.CorrelationId, msg.DomainId);
                return;
            }

            IDevicesResponse response = await HandleRequestAsync(msg);
            await context.RespondAsync(response);
        }

        private async Task<IDevicesResponse> HandleRequestAsync(IDevicesRequest request)
        {
            // Both mappings depend on AutoMapper maps configured from IDevicesRequest to
            // DeviceQuery and from DeviceQueryResponse to IDevicesResponse. That configuration
            // decides which request fields reach the query.
            DeviceQuery query = _mapper.Map<IDevicesRequest, DeviceQuery>(request);
            DeviceQueryResponse response = await _deviceProvider.GetAllAsync(query);
            return _mapper.Map<DeviceQueryResponse, IDevicesResponse>(response);
        }
    }
}
