using Ixdalin.MessageBroker.Contracts.Payloads;

namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// Option class to query for command types.
    /// </summary>
    public class CommandTypeQuery : PagedQuery
    {
        /// <summary>
        /// Instantiates a new <see cref="CommandTypeQuery"/>.
        /// </summary>
        /// <param name="userContext">The user context.</param>
        /// <param name="name">The partial name to search for.</param>
        /// <param name="id">The command type id to search for.</param>
        /// <param name="category">The category to filter by.</param>
        /// <param name="tag">The partial tag to filter by.</param>
        /// <param name="skip">The amount of values to skip.</param>
        /// <param name="take">The amount of values to return.</param>
        public CommandTypeQuery(UserContext userContext, string id = null, string name = null, string category = null,
            string tag = null, int? skip = null, int? take = null) : base(skip, take)
        {
            // Filters are stored as given, null or empty included. The PagedQuery base has already
            // applied the paging defaults (skip 0, take 1000).
            Name = name;
            Id = id;
            Category = category;
            Tag = tag;
            // Only userContext is mandatory. A null throws here, after the base constructor has
            // already run.
            UserContext = userContext ?? throw new System.ArgumentNullException(nameof(userContext));
        }

        /// <summary>
        /// Gets the command type id to search for.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the partial name to search for.
        /// </summary>
        public string Name { get; }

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
