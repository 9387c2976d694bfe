/*
 * Carries a lead callback whose properties bind to exact PascalCase JSON names, with Data holding
 * the lead itself.
 */
using System;
using System.Text.Json.Serialization;
using Mimevel.CRM.SDK.Models;

namespace Mimevel.CRM.SDK.Callback
{
    public class LeadReceivedCallback
    {
        [JsonPropertyName("Event")]
        public string Event { get; set; }

        [JsonPropertyName("PageID")]
        public string PageID { get; set; }

        [JsonPropertyName("PageName")]
        public string PageName { get; set; }

        /// <summary>
        /// The type is non-nullable, so a missing Date leaves default(DateTimeOffset).
        /// </summary>
        [JsonPropertyName("Date")]
        public DateTimeOffset Date { get; set; }

        [JsonPropertyName("Data")]
        public Lead Data { get; set; }
    }
}
