/*
 * Answers area-type requests over MassTransit. Consume silently drops a request that has no
 * message, and logs and ignores any request whose DomainId is not "IP". HandleRequestAsync then
 * reads the provider's area types, maps each model to the contract payload with AutoMapper and
 * replies on the request's own context. Any failure is logged and rethrown, so the message
 * pipeline still sees the fault.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.MessageBroker.Contracts.DomainSpecific;
using MassTransit;
using Microsoft.Extensions.Logging;
using Ixdalin.MessageBroker.Contracts.RequestResponse.AreaTypes;
using System.Linq;
using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using AreaType = Ixdalin.Intrusion.Api.Models.AreaType;
using AreaTypePayload = Ixdalin.MessageBroker.Contracts.Payloads.AreaType;

namespace Ixdalin.Intrusion.Api.Consumers
{
    // http://masstransit-project.com/MassTransit/usage/message-consumers.html
    internal class AreaTypesRequestConsumer : IConsumer<IAreaTypesRequest>
    {
        readonly ILogger<AreaTypesRequestConsumer> _logger;
        readonly IAreaTypeProvider _areaTypeProvider;
        readonly IMapper _mapper;

        public AreaTypesRequestConsumer(ILogger<AreaTypesRequestConsumer> logger, IAreaTypeProvider areaTypeProvider, IMapper mapper)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _areaTypeProvider = areaTypeProvider ?? throw new ArgumentNullException(nameof(areaTypeProvider));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public async Task Consume(ConsumeContext<IAreaTypesRequest> context)
        {
            // A null context or message is dropped without a log entry and without a reply.
            if (context?.Message == null)
            {
                return;
            }

            var request = context.Message;

            // The comparison is exact and case-sensitive, so "ip" or a null DomainId is also
            // logged and left unanswered.
            if (request.DomainId != "IP")
            {
                _logger.LogWarning("{0} Ignoring request for device types of domain '{1}'!",
                    context.CorrelationId,
                    request.DomainId);

                return;
            }

            await HandleRequestAsync(context);
        }

        private async Task HandleRequestAsync(ConsumeContext<IAreaTypesRequest> context)
        {

            try
            {
                var areaTypes = _areaTypeProvider.GetAreaTypes();

                // The AutoMapper profile must define a map from AreaType to AreaTypePayload.
                // Without it, Map throws here and the catch below logs the error.
                var mappedAreaTypes = _mapper.Map<IEnumerable<AreaType>, IEnumerable<AreaTypePayload>>(areaTypes);

                var response = new AreaTypeResponse(mappedAreaTypes);

                await context.RespondAsync(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e,"Failed to handle event types request");
                // A bare throw keeps the original stack trace and lets MassTransit treat the
                // message as faulted instead of consumed.
                throw;
            }
        }

        /// <summary>
        /// A private implementation of the reply contract, built only by HandleRequestAsync.
        /// </summary>
        private class AreaTypeResponse : IAreaTypesResponse
        {
            public AreaTypeResponse(IEnumerable<AreaTypePayload> areaTypes)
            {
                // ToList materialises the mapped sequence once. AreaTypes is then a fixed list
                // that does not repeat the mapping each time it is read.
                AreaTypes = areaTypes.ToList();
            }

            public IList<AreaTypePayload> AreaTypes { get; }
        }
    }
}
