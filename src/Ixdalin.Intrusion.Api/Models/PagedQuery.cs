namespace Ixdalin.Intrusion.Api.Models
{
    /// <summary>
    /// A base implementation for paged requests. Use it for the pagination option
    /// in HTTP GET requests.
    /// </summary>
    public class PagedQuery
    {
        /// <summary>
        /// Instantiates a new <see cref="PagedQuery"/>.
        /// </summary>
        /// <param name="skip"> parameter to denote how many items should be skip</param>
        /// <param name="take"> parameter to denote how many items should be retrieved</param>
        public PagedQuery(int? skip, int? take)
        {
            // A missing skip becomes 0 and a missing take becomes 1000. Explicit values, including
            // zero or negatives, pass through unchanged. For example, skip null and take 50 give
            // Skip 0 and Take 50.
            Skip = skip.GetValueOrDefault();
            Take = take ?? 1000;
        }

        /// <summary>
        /// Gets a count of the number of records to be skipped.
        /// </summary>
        public int Skip { get; }

        /// <summary>
        /// Gets a count of the number of records to be taken.
        /// </summary>
        public int Take { get; }
    }
}
