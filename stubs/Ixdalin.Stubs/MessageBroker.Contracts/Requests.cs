// Stand-in for the AMS message contracts (Ixdalin.MessageBroker.Contracts): the request and response
// interfaces that the intrusion service consumes, answers or sends, written from their callers.
using System.Collections.Generic;
using Ixdalin.MessageBroker.Contracts.DomainSpecific;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.MessageBroker.Contracts.DomainSpecific
{
    /// <summary>
    /// A request that only the integration of one domain answers.
    /// </summary>
    public interface IDomainSpecificRequest
    {
        string DomainId { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.EventTypes
{
    public interface IEventTypesRequest : IDomainSpecificRequest
    {
        UserContext UserContext { get; }

        string Name { get; }

        string EventTypeId { get; }

        string Category { get; }

        string Tag { get; }

        PagingRequest PagingRequest { get; }
    }

    public interface IEventTypesResponse
    {
        IList<EventType> EventTypes { get; }

        PagingResponse PagingResponse { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.DeviceTypes
{
    public interface IDeviceTypesRequest : IDomainSpecificRequest
    {
    }

    public interface IDeviceTypesResponse
    {
        IList<DeviceType> DeviceTypes { get; }

        PagingResponse PagingResponse { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.CommandTypes
{
    public interface ICommandTypesRequest : IDomainSpecificRequest
    {
        UserContext UserContext { get; }

        string Id { get; }

        string Name { get; }

        string Category { get; }

        string Tag { get; }

        PagingRequest PagingRequest { get; }
    }

    public interface ICommandTypesResponse
    {
        IList<CommandType> CommandTypes { get; }

        PagingResponse PagingResponse { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.AreaTypes
{
    public interface IAreaTypesRequest : IDomainSpecificRequest
    {
    }

    public interface IAreaTypesResponse
    {
        IList<AreaType> AreaTypes { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.Devices
{
    public interface IDevicesRequest : IDomainSpecificRequest
    {
        UserContext UserContext { get; }

        string DeviceId { get; }

        string DeviceName { get; }

        string DeviceTypeId { get; }

        PagingRequest PagingRequest { get; }
    }

    public interface IDevicesResponse
    {
        IList<Device> Devices { get; }

        PagingResponse PagingResponse { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.Areas
{
    public interface IAreasRequest : IDomainSpecificRequest
    {
        UserContext UserContext { get; }

        string AreaId { get; }

        string AreaTypeId { get; }

        PagingRequest PagingRequest { get; }
    }

    public interface IAreasResponse
    {
        IList<Area> Areas { get; }

        PagingResponse PagingResponse { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.Commands
{
    public interface ICommandExecutionRequest : IDomainSpecificRequest
    {
        string CommandTypeId { get; }

        string DeviceId { get; }
    }

    public interface IBulkCommandExecutionRequest : IDomainSpecificRequest
    {
        string CommandTypeId { get; }

        IList<string> DeviceIds { get; }
    }

    public interface ICommandExecutionResponse
    {
        bool Success { get; }

        int ErrorCode { get; }

        string ErrorMessage { get; }

        IDictionary<string, string> Payload { get; }
    }

    public interface IBulkCommandExecutionResponse
    {
        IEnumerable<ICommandExecutionResponse> Responses { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.ContextualCommands
{
    public interface IContextualDeviceCommandsRequest : IDomainSpecificRequest
    {
        string DeviceId { get; }

        UserContext UserContext { get; }
    }

    public interface IContextualAreaCommandsRequest : IDomainSpecificRequest
    {
        string AreaId { get; }

        UserContext UserContext { get; }
    }

    public interface IContextualCommandsResponse
    {
        IList<ContextualCommand> ContextualCommands { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.States
{
    public interface IStatesRequest
    {
        IList<string> EntityIds { get; }

        IList<string> StateTypeIds { get; }

        UserContext UserContext { get; }

        PagingRequest PagingRequest { get; }

        bool IntegrationOnly { get; }
    }

    public interface IStatesResponse
    {
        IList<StateEntityValue> States { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.KeyValues
{
    public interface IKeyValueRequest
    {
        string Key { get; }

        KeyValueContext KeyValueContext { get; }
    }

    public interface IKeyValueResponse
    {
        string Value { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.RequestResponse.RpsApiConfiguration
{
    public interface IRpsApiEndpointValidationRequest
    {
        string EndpointAddress { get; }

        /// <summary>
        /// The user name, encrypted with <c>Crypt()</c>.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// The password, encrypted with <c>Crypt()</c>.
        /// </summary>
        string Password { get; }
    }

    public interface IRpsApiEndpointValidationResponse
    {
        int ErrorCode { get; }

        string ErrorMessage { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.States
{
    public interface IUpdateEntityStateCommand
    {
        Entity Entity { get; }

        StateValue StateValue { get; }

        UserContext UserContext { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.Events
{
    public interface IPublishEventCommand
    {
        EventSpecification EventSpecification { get; }

        UserContext UserContext { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Commands.Versions
{
    /// <summary>
    /// Asks every service to publish its <see cref="Facts.Versions.IVersionFact"/>.
    /// </summary>
    public interface ISendVersionCommand
    {
    }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.Versions
{
    public interface IVersionFact
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }

        bool IsApi { get; }

        string Version { get; }

        string ProductVersion { get; }
    }
}

namespace Ixdalin.MessageBroker.Contracts.Facts.KeyValues
{
    public interface IKeyValueUpdatedFact
    {
        string Key { get; }

        KeyValueContext KeyValueContext { get; }

        string Value { get; }
    }
}
