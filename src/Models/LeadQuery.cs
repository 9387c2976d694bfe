namespace Mimevel.CRM.SDK.Models
{
    /// <summary>
    /// Narrows the leads returned for a date range - leave every property null
    /// to return all of them.
    /// </summary>
    public class LeadQuery
    {
        /// <summary>
        /// Only the leads for this Facebook page.
        /// </summary>
        public string PageID { get; set; }

        /// <summary>
        /// Only the leads for this lead form.
        /// </summary>
        public string FormID { get; set; }

        /// <summary>
        /// The cursor from the previous page's <see cref="LeadListResult.NextCursor"/>
        /// - never send one you made up or edited.
        /// </summary>
        public string Cursor { get; set; }

        /// <summary>
        /// How many leads to return per page.
        /// </summary>
        public int? Limit { get; set; }
    }
}
