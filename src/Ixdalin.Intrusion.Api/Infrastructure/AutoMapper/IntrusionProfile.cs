/*
 * AutoMapper profile that converts between message-broker request/response contracts, the API's
 * query and result models, and broker payload types. Inbound request maps build query objects,
 * turning an optional Base64 paging cursor into an integer cursor and passing the limit through.
 * Outbound response maps convert each result collection through the element maps registered in the
 * same constructor and re-encode the next cursor as a string. Private response classes copy those
 * collections into lists and wrap the cursor in a PagingResponse.
 */
using AutoMapper;
using Ixdalin.Intrusion.Api.Application.Services.AreaTypes;
using Ixdalin.Intrusion.Api.Application.Services.Cursor;
using Ixdalin.Intrusion.Api.Models;
using Ixdalin.Intrusion.Ace.Integration.Models;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Areas;
using Ixdalin.MessageBroker.Contracts.RequestResponse.CommandTypes;
using Ixdalin.MessageBroker.Contracts.RequestResponse.Devices;
using Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxdalinEventTypesResponse = Ixdalin.Intrusion.Api.Models.EventTypeQueryResponse;
using IxdalinEventTypeQuery = Ixdalin.Intrusion.Api.Models.EventTypeQuery;
using IxdalinCommandTypesResponse = Ixdalin.Intrusion.Api.Models.CommandTypeQueryResponse;
using IxdalinCommandTypeQuery = Ixdalin.Intrusion.Api.Models.CommandTypeQuery;

namespace Ixdalin.Intrusion.Api.Infrastructure.AutoMapper
{
    [ExcludeFromCodeCoverage]
    internal class IntrusionProfile : Profile
    {

        /// <summary>
        /// Every map uses ConstructUsing, so each destination is built by a positional constructor
        /// call. Argument order must match each constructor's parameter order exactly, because
        /// same-typed arguments such as ids and names would swap silently.
        /// </summary>
        public IntrusionProfile()
        {
            // The source is the integration SDK's event type. Its fields are copied one to one
            // into the broker payload.
            this.CreateMap<Sdk.Integration.Models.EventType, MessageBroker.Contracts.Payloads.EventType>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.EventType(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.Tags,
                    d.Properties,
                    d.Categories));

            this.CreateMap<Models.DeviceType, MessageBroker.Contracts.Payloads.DeviceType>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.DeviceType(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.DeviceFamily,
                    d.Tags,
                    d.Properties,
                    d.Categories,
                    d.EventTypeIds,
                    d.StateTypeIds,
                    d.CommandTypeIds));

            this.CreateMap<Models.CommandType, MessageBroker.Contracts.Payloads.CommandType>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.CommandType(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.Tags,
                    d.Properties,
                    d.Categories));

            this.CreateMap<Models.AreaType, MessageBroker.Contracts.Payloads.AreaType>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.AreaType(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.AreaFamily,
                    d.Tags,
                    d.Properties,
                    d.Categories,
                    d.EventTypeIds,
                    d.StateTypeIds,
                    d.CommandTypeIds));

            // Builds a domain Area from a panel area. The domain id is fixed to "IP" and the area
            // type to AreaTypeConstants.AreaTypeId_AreaId. PanelId fills the seventh constructor
            // parameter, the slot that the Area-to-payload map below reads as ParentDeviceId.
            // Every other slot is null.
            this.CreateMap<AcePanelArea, Models.Area>()
                .ConstructUsing(d => new Models.Area(
                    d.Id,
                    "IP",
                    d.Name,
                    null,
                    AreaTypeConstants.AreaTypeId_AreaId,
                    null,
                    d.PanelId,
                    null,
                    null,
                    null,
                    null))
                .ForMember(d => d.Properties, opt => opt.Ignore());

            this.CreateMap<Models.Device, MessageBroker.Contracts.Payloads.Device>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.Device(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.DeviceTypeId,
                    d.ParentDeviceId,
                    d.ParentAreaId,
                    d.Capabilities,
                    d.Tags,
                    d.Properties));

            this.CreateMap<Models.Area, MessageBroker.Contracts.Payloads.Area>()
                .ConstructUsing(d => new MessageBroker.Contracts.Payloads.Area(
                    d.Id,
                    d.DomainId,
                    d.Name,
                    d.Description,
                    d.AreaTypeId,
                    d.ParentAreaId,
                    d.ParentDeviceId,
                    d.DeviceIds,
                    d.Capabilities,
                    d.Tags,
                    d.Properties));

            // If the request has no PagingRequest, the cursor becomes 0 and the limit null.
            this.CreateMap<IDevicesRequest, Api.Models.DeviceQuery>()
                .ConstructUsing(d => new DeviceQuery(
                    d.UserContext,
                    d.DeviceId,
                    d.DeviceName,
                    d.DeviceTypeId,
                    MapCursor(d.PagingRequest),
                    MapLimit(d.PagingRequest)));

            // The (source, context) overload exposes ctx.Mapper, so Result is converted with the
            // Device map above. A null NextCursor leaves PagingResponse null in the resulting
            // DevicesResponse.
            this.CreateMap<Models.DeviceQueryResponse, IDevicesResponse>()
                .ConstructUsing((d, ctx) => new DevicesResponse(
                    ctx.Mapper.Map<IEnumerable<Models.Device>, IEnumerable<MessageBroker.Contracts.Payloads.Device>>(d.Result),
                    MapNextCursor(d.NextCursor)));

            // AreaQuery takes the area id and type id before the user context, unlike DeviceQuery,
            // which takes the user context first.
            this.CreateMap<IAreasRequest, AreaQuery>()
                .ConstructUsing(d => new AreaQuery(
                    d.AreaId,
                    d.AreaTypeId,
                    d.UserContext,
                    MapCursor(d.PagingRequest),
                    MapLimit(d.PagingRequest)));

            this.CreateMap<Models.AreaQueryResponse, IAreasResponse>()
                .ConstructUsing((d, ctx) => new AreasResponse(
                    ctx.Mapper.Map<IEnumerable<Models.Area>, IEnumerable<MessageBroker.Contracts.Payloads.Area>>(d.Result),
                    MapNextCursor(d.NextCursor)));

            // Id comes before Name here, while the event type query below takes Name before
            // EventTypeId. Each order follows its own constructor.
            this.CreateMap<ICommandTypesRequest, IxdalinCommandTypeQuery>()
                .ConstructUsing(d => new IxdalinCommandTypeQuery(
                    d.UserContext,
                    d.Id,
                    d.Name,
                    d.Category,
                    d.Tag,
                    MapCursor(d.PagingRequest),
                    MapLimit(d.PagingRequest)));

            // Unlike devices and areas, this response always carries a PagingResponse object, even
            // when NextCursor is null.
            this.CreateMap<IxdalinCommandTypesResponse, ICommandTypesResponse>()
                .ConstructUsing((d, ctx) => new CommandTypeResponse(
                    ctx.Mapper.Map<IEnumerable<Models.CommandType>, IEnumerable<MessageBroker.Contracts.Payloads.CommandType>>(d.Result),
                    MapNextCursor(d.NextCursor)));

            this.CreateMap<IEventTypesRequest, IxdalinEventTypeQuery>()
                .ConstructUsing(d => new IxdalinEventTypeQuery(
                    d.UserContext,
                    d.Name,
                    d.EventTypeId,
                    d.Category,
                    d.Tag,
                    MapCursor(d.PagingRequest),
                    MapLimit(d.PagingRequest)));

            // Result is passed straight to EventTypeResponse without ctx.Mapper. Its elements must
            // therefore already be payload EventType instances, since that constructor accepts
            // only that type.
            this.CreateMap<IxdalinEventTypesResponse, IEventTypesResponse>()
                .ConstructUsing(d => new EventTypeResponse(d.Result, MapNextCursor(d.NextCursor)));
        }

        /// <summary>
        /// Turns an integer next cursor into an opaque string for the broker contract. A null input
        /// gives null, which DevicesResponse and AreasResponse treat as "no next page".
        /// </summary>
        private string MapNextCursor(int? nextCursor)
        {
            return nextCursor.HasValue ? new Base64CursorTransform().EncodeInt(nextCursor.Value) : null;
        }

        /// <summary>
        /// Reverses MapNextCursor for inbound requests. A null PagingRequest, or a null or empty
        /// Cursor, gives 0 without decoding. Any other value is decoded by
        /// Base64CursorTransform.DecodeInt, so a cursor produced by MapNextCursor for 40 decodes
        /// back to 40.
        /// </summary>
        private static int MapCursor(MessageBroker.Contracts.Payloads.PagingRequest? pagingRequest)
        {
            return !string.IsNullOrEmpty(pagingRequest?.Cursor) ? new Base64CursorTransform().DecodeInt(pagingRequest.Cursor) : 0;
        }

        /// <summary>
        /// The limit passes through unchanged, so a missing PagingRequest or an unset Limit both
        /// give null.
        /// </summary>
        private static int? MapLimit(MessageBroker.Contracts.Payloads.PagingRequest? pagingRequest)
        {
            return pagingRequest?.Limit;
        }

        /// <summary>
        /// Each private response class below implements the matching broker response interface,
        /// because the maps above must return that interface type.
        /// </summary>
        private class DevicesResponse : IDevicesResponse
        {
            public DevicesResponse(IEnumerable<MessageBroker.Contracts.Payloads.Device> devices, string cursor = null)
            {
                // ToList enumerates the mapped sequence once, at construction. Later reads of
                // Devices therefore do not map again, and a null sequence throws here.
                Devices = devices.ToList();
                // A null cursor leaves PagingResponse null. Any other string, including an empty
                // one, is wrapped.
                PagingResponse = cursor != null ? new MessageBroker.Contracts.Payloads.PagingResponse(cursor) : null;
            }

            public IList<MessageBroker.Contracts.Payloads.Device> Devices { get; }

            public MessageBroker.Contracts.Payloads.PagingResponse? PagingResponse { get; }
        }

        private class AreasResponse : IAreasResponse
        {
            public AreasResponse(IEnumerable<MessageBroker.Contracts.Payloads.Area> areas, string cursor = null)
            {
                // Same materialisation as DevicesResponse: the mapped areas are enumerated once,
                // into a list, when the response is built.
                Areas = areas.ToList();
                PagingResponse = cursor != null ? new MessageBroker.Contracts.Payloads.PagingResponse(cursor) : null;
            }

            public IList<MessageBroker.Contracts.Payloads.Area> Areas { get; }

            public MessageBroker.Contracts.Payloads.PagingResponse? PagingResponse { get; }
        }

        private class CommandTypeResponse : ICommandTypesResponse
        {
            public CommandTypeResponse(IEnumerable<MessageBroker.Contracts.Payloads.CommandType> commandTypes, string nextCursor)
            {
                CommandTypes = commandTypes.ToList();
                // The cursor is wrapped unconditionally, so a null nextCursor still produces a
                // PagingResponse object and the property is never null.
                PagingResponse = new MessageBroker.Contracts.Payloads.PagingResponse(nextCursor);
            }

            public IList<MessageBroker.Contracts.Payloads.CommandType> CommandTypes { get; }

            public MessageBroker.Contracts.Payloads.PagingResponse PagingResponse { get; }
        }

        private class EventTypeResponse : IEventTypesResponse
        {
            public EventTypeResponse(IEnumerable<MessageBroker.Contracts.Payloads.EventType> eventTypes, string nextCursor)
            {
                EventTypes = eventTypes.ToList();
                // The event type response follows the same rule as CommandTypeResponse:
                // PagingResponse is always set, whatever nextCursor holds.
                PagingResponse = new MessageBroker.Contracts.Payloads.PagingResponse(nextCursor);
            }

            public IList<MessageBroker.Contracts.Payloads.EventType> EventTypes { get; }

            public MessageBroker.Contracts.Payloads.PagingResponse PagingResponse { get; }
        }
    }
}
