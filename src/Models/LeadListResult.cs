using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Models
{
    /// <summary>
    /// One page of leads within a date range, as returned by the Mimevel CRM
    /// leads API.
    /// </summary>
    public class LeadListResult : BaseApiResult
    {
        /// <summary>
        /// The leads on this page.
        /// </summary>
        [JsonPropertyName("Leads")]
        public List<Lead> Leads { get; set; } = new List<Lead>();

        /// <summary>
        /// The cursor to pass back to fetch the next page - empty once the
        /// range is exhausted. Opaque: do not construct it with your own values.
        /// </summary>
        [JsonPropertyName("NextCursor")]
        public string NextCursor { get; set; }

        /// <summary>
        /// True when there are further pages to fetch.
        /// </summary>
        [JsonIgnore]
        public bool HasMore => !string.IsNullOrEmpty(NextCursor);
    }
}
