/*
 * Permission levels a command can require: none, or intrusion control.
 */
namespace Ixdalin.Intrusion.Api.Configuration
{
    internal enum CommandPermission
    {
        None,

        /// <summary>
        /// Intrusion.Control permission
        /// </summary>
        IntrusionControl,
    }
}
