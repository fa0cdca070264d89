using System;
using Resource = Ixdalin.Intrusion.Api.Properties.Resource;
using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models.ContextualCommands
{
    /// <summary>
    /// Holds information about the status of a single <see cref="CommandType"/>.
    /// </summary>
    public class CommandInfo
    {
        /// <summary>
        /// When the status was evaluated on.
        /// </summary>
        public DateTimeOffset EvaluatedOn { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// The string identifier of the current <see cref="CommandType"/>.
        /// </summary>
        public string CommandTypeId => CommandType.Id;
        
        /// <summary>
        /// Gets the current <see cref="CommandType"/>.
        /// </summary>
        public CommandType CommandType { get; }
        
        /// <summary>
        /// Gets the reason for the status. Applicable only if the command can't be invoked.
        /// </summary>
        public string ReasonText { get; private set; }
        
        /// <summary>
        /// Gets whether the command can be executed.
        /// </summary>
        public bool CanExecute { get; private set; }
        
        /// <summary>
        /// Gets the reason for why the command can't be executed.
        /// </summary>
        public ReasonType ReasonType { get; private set; }
        
        /// <summary>
        /// Initializes a new <see cref="CommandInfo"/> instance.
        /// </summary>
        /// <param name="commandType">The command type invoked by the <see cref="CommandInfo"/>.</param>
        public CommandInfo(CommandType commandType)
        {
            // A new instance always starts allowed. Callers then downgrade it with SetNotAllowed.
            CommandType = commandType ?? throw new ArgumentNullException(nameof(commandType));
            // EventTypeQuery is not involved here. EvaluatedOn is stamped when the instance is
            // created, and neither SetAllowed nor SetNotAllowed updates it.
            SetAllowed();
        }

        /// <summary>
        /// Marks the command as allowed.
        /// </summary>
        public void SetAllowed()
        {
            // SetAllowed is public, so it also resets an instance that was marked not allowed,
            // restoring the allowed text and ReasonType.Allowed.
            ReasonText = Resource.ReasonType_Allowed;
            CanExecute = true;
            ReasonType = ReasonType.Allowed;
        }

        /// <summary>
        /// Marks the command as not allowed and sets the reason.
        /// </summary>
        /// <param name="reasonType">The reason associated by why the command can't be invoked.</param>
        public void SetNotAllowed(ReasonType reasonType)
        {
            // Allowed cannot be used as a denial reason. Use SetAllowed to mark a command allowed.
            if (reasonType == ReasonType.Allowed)
            {
                throw new InvalidOperationException("'ReasonType.Allowed' is valid for 'NotAllowed'");
            }

            // The first denial wins: once not allowed, later calls keep the original reason and
            // text. Only SetAllowed clears it.
            if (!CanExecute)
            {
                return;
            }
            ReasonText = GetReasonText(reasonType);
            CanExecute = false;
            ReasonType = reasonType;
        }

        /// <summary>
        /// Maps <see cref="CommandInfo"/> into <see cref="CommandStatus"/>
        /// </summary>
        /// <returns>A <see cref="CommandStatus"/> instance.</returns>
        public CommandStatus AsCommandStatus()
        {
            // EvaluatedOn is copied from this instance, so it is not re-stamped when the status is
            // mapped.
            return new CommandStatus{CommandTypeId=CommandType.Id, CanExecute=CanExecute, ReasonType = ReasonType, ReasonText = ReasonText, EvaluatedOn = EvaluatedOn};
        }

        private static string GetReasonText(ReasonType reasonType)
        {
            switch (reasonType)
            {
                // SetNotAllowed rejects Allowed first, so it never reaches this branch. Any
                // ReasonType value not listed throws, so each new enum member needs a case here.
                case ReasonType.Allowed:
                    return Resource.ReasonType_Allowed;
                case ReasonType.NotValidForDeviceType:
                    return Resource.ReasonType_NotValidForDeviceType;
                case ReasonType.NotValidForConfiguration:
                    return Resource.ReasonType_NotValidForConfiguration;
                case ReasonType.NotValidForDeviceState:
                    return Resource.ReasonType_NotValidForDeviceState;
                case ReasonType.NoPermission:
                    return Resource.ReasonType_NoPermission;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reasonType), reasonType, "Unknown reason type");
            }
        }
    }
}
