using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Models
{
    /// <summary>
    /// One lead as returned by the Mimevel CRM leads API.
    /// </summary>
    public class Lead
    {
        /// <summary>
        /// The Facebook lead id. Use it to detect a repeat submission - the
        /// same lead can turn up in more than one page of results.
        /// </summary>
        [JsonPropertyName("LeadID")]
        public string LeadID { get; set; }

        [JsonPropertyName("PageID")]
        public string PageID { get; set; }

        [JsonPropertyName("PageName")]
        public string PageName { get; set; }

        [JsonPropertyName("FormID")]
        public string FormID { get; set; }

        [JsonPropertyName("FormName")]
        public string FormName { get; set; }

        /// <summary>
        /// When the person submitted the form, from Facebook.
        /// </summary>
        [JsonPropertyName("LeadTime")]
        public DateTimeOffset LeadTime { get; set; }

        /// <summary>
        /// When MimevelCRM pulled it in - what <see cref="MimevelLeadsClient.GetLeadsAsync"/>
        /// filters its date range by.
        /// </summary>
        [JsonPropertyName("DateReceived")]
        public DateTimeOffset DateReceived { get; set; }

        [JsonPropertyName("IsOrganic")]
        public bool IsOrganic { get; set; }

        /// <summary>
        /// Where the form was submitted, eg <c>facebook</c>.
        /// </summary>
        [JsonPropertyName("Platform")]
        public string Platform { get; set; }

        /// <summary>
        /// The advert the lead came from - empty for organic leads.
        /// </summary>
        [JsonPropertyName("AdID")]
        public string AdID { get; set; }

        [JsonPropertyName("AdName")]
        public string AdName { get; set; }

        [JsonPropertyName("AdSetID")]
        public string AdSetID { get; set; }

        [JsonPropertyName("AdSetName")]
        public string AdSetName { get; set; }

        [JsonPropertyName("CampaignID")]
        public string CampaignID { get; set; }

        [JsonPropertyName("CampaignName")]
        public string CampaignName { get; set; }

        /// <summary>
        /// The person's name.
        /// </summary>
        [JsonPropertyName("FullName")]
        public string FullName { get; set; }

        [JsonPropertyName("Email")]
        public string Email { get; set; }

        [JsonPropertyName("PhoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Every named field submitted.
        /// </summary>
        [JsonPropertyName("Fields")]
        public List<LeadField> Fields { get; set; } = new List<LeadField>();

        /// <summary>
        /// The first value of a named field, matched case-insensitively, or null.
        /// </summary>
        public string GetValue(string name)
        {
            // Returns null both when the field is missing and when its list of values is empty.
            var values = GetValues(name);
            return values.Count > 0 ? values[0] : null;
        }

        /// <summary>
        /// Every value of the first field with this name, matched
        /// case-insensitively, or an empty list.
        /// </summary>
        public IReadOnlyList<string> GetValues(string name)
        {
            if (Fields != null)
            {
                foreach (var field in Fields)
                {
                    // Fields with a null value list are skipped, so a later field with the same
                    // name can match instead.
                    if (field != null &&
                        field.Values != null &&
                        string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Hands back the list itself, not a copy; a caller that casts it back to a
                        // list can change the lead.
                        return field.Values;
                    }
                }
            }

            // Never returns null, so callers can enumerate the result without a check.
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// A named field submitted on a lead form.
    /// </summary>
    public class LeadField
    {
        /// <summary>
        /// The field's name as it appears on the form.
        /// </summary>
        [JsonPropertyName("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The submitted values - usually one, but a dropdown allowing several
        /// answers can carry more.
        /// </summary>
        [JsonPropertyName("Values")]
        public List<string> Values { get; set; } = new List<string>();
    }
}
