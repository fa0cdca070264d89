using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Option class to query for event types.
    /// </summary>
    public class EventTypeQuery : PagedQuery
    {
        /// <summary>
        /// Instantiates a new <see cref="EventTypeQuery"/>.
        /// </summary>
        /// <param name="userContext">The user context.</param>
        /// <param name="name">The partial name to search for.</param>
        /// <param name="typeId">The event type id to search for.</param>
        /// <param name="category">The category to filter by.</param>
        /// <param name="tag">The partial tag to filter by.</param>
        /// <param name="skip">The amount of values to skip.</param>
        /// <param name="take">The amount of values to return.</param>
        public EventTypeQuery(UserContext userContext, string name = null, string typeId = null,
            string category = null, string tag = null, int? skip = null, int? take = null) : base(skip, take)
        {
            // name comes before typeId here, the reverse of CommandTypeQuery's id-then-name order,
            // so positional arguments don't carry over between the two queries.
            Name = name;
            TypeId = typeId;
            Category = category;
            Tag = tag;
            // Unlike the device and command type queries, a null userContext is accepted and
            // stored, so readers of UserContext must allow for null.
            UserContext = userContext;
        }

        /// <summary>
        /// Gets the partial name to search for.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the event type id to search for.
        /// </summary>
        public string TypeId { get; }

        /// <summary>
        /// Gets the category filter.
        /// </summary>
        public string Category { get; }

        /// <summary>
        /// Gets the tag filter.
        /// </summary>
        public string Tag { get; }

        /// <summary>
        /// Gets the user context.
        /// </summary>
        public UserContext UserContext { get; }
    }
}
