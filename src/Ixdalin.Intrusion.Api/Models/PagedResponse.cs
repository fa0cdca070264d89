namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// The Response used for paginated queries.
    /// </summary>
    public class PagedResponse
    {
        /// <summary>
        /// Instantiates a new <see cref="PagedResponse"/>.
        /// </summary>
        /// <param name="nextCursor">The cursor for the page of items after the reply payload.</param>
        public PagedResponse(int? nextCursor)
        {
            // The cursor is stored as is, null included, with no range or sign check.
            NextCursor = nextCursor;
        }

        /// <summary>
        /// Gets the page of items to return after the reply payload.
        /// </summary>
        public int? NextCursor { get; }
    }
}
