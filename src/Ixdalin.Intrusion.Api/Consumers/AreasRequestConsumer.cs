/*
 * Answers area queries. After the same null and "IP" domain filtering as the other consumers, it
 * maps the request into an AreaQuery and passes it to IAreaProvider.QueryAsync. The provider's
 * AreaQueryResponse is then mapped back to the IAreasResponse contract and sent as the reply.
 * Exceptions are not caught here and propagate to MassTransit.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.Intrusion.Api.Application.Services.Areas;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.MessageBroker.Contracts.DomainSpecific;
using Ixdalin.MessageBroker.Contracts.Payloads;
using MassTransit;
using Microsoft.Extensions.Logging;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Areas;

namespace Ixdalin.Intrusion.Api.Consumers
{
    // http://masstransit-project.com/MassTransit/usage/message-consumers.html
    internal class AreasRequestConsumer : IConsumer<IAreasRequest>
    {
        readonly ILogger<AreasRequestConsumer> _logger;
        readonly IAreaProvider _areaService;
        readonly IMapper _mapper;

        public AreasRequestConsumer(ILogger<AreasRequestConsumer> logger, IAreaProvider areaService, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _areaService = areaService ?? throw new ArgumentNullException(nameof(areaService));
        }

        public async Task Consume(ConsumeContext<IAreasRequest> context)
        {
            if (context?.Message == null)
            {
                return;
            }

            var request = context.Message;

            // Any other domain, including a null DomainId, gets a warning and no reply.
            if (request.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for devices of domain '{1}'!",
                    context.CorrelationId,
                    request.DomainId);

                return;
            }
            
            var response = await HandleRequestAsync(request);

            await context.RespondAsync(response);
        }

        private async Task<IAreasResponse> HandleRequestAsync(IAreasRequest request)
        {
            // This map and the one below both need definitions in the AutoMapper profile. If one
            // is missing, Map throws and no response is sent.
            var query = _mapper.Map<IAreasRequest, AreaQuery>(request);
            var response = await _areaService.QueryAsync(query);

            return _mapper.Map<AreaQueryResponse, IAreasResponse>(response);
        }
    }
}
