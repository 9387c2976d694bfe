using Mimevel.CRM.SDK.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Client for the Mimevel CRM leads API, which returns the leads received by
    /// the signed in site within a date range.
    /// </summary>
    /// <remarks>
    /// Authenticate through <see cref="MimevelApiClient.AuthenticateAsync"/> (or
    /// <see cref="MimevelApiClient.SetBearerToken"/>) first.
    /// </remarks>
    public class MimevelLeadsClient : MimevelApiClient, IMimevelLeadsClient
    {
        private const string BaseRoute = "api/v4.0/CRMApi/Leads";

        public MimevelLeadsClient(string baseUrl) : base(baseUrl) { }

        public MimevelLeadsClient(HttpClient httpClient) : base(httpClient) { }

        /// <summary>
        /// Returns leads received between <paramref name="from"/> and
        /// <paramref name="to"/>, one page.
        /// </summary>
        /// <remarks>
        /// Pass the result's <see cref="LeadListResult.NextCursor"/> back in
        /// <see cref="LeadQuery.Cursor"/> to step through further pages, or use
        /// <see cref="GetAllLeadsAsync"/> to do that for you.
        /// </remarks>
        public Task<LeadListResult> GetLeadsAsync(DateTimeOffset from, DateTimeOffset to,
            LeadQuery query = null, CancellationToken cancellationToken = default)
        {
            // from and to are always sent; query filters are appended only when non-blank.
            var endpoint = new StringBuilder("GetLeads?from=")
                .Append(Moment(from))
                .Append("&to=")
                .Append(Moment(to));

            if (query != null)
            {
                Append(endpoint, "pageId", query.PageID);
                Append(endpoint, "formId", query.FormID);
                Append(endpoint, "cursor", query.Cursor);

                // Limit is formatted with the invariant culture so the number carries no locale
                // grouping.
                if (query.Limit.HasValue)
                {
                    Append(endpoint, "limit", query.Limit.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            return GetAsync<LeadListResult>(BaseRoute, endpoint.ToString(), cancellationToken);
        }

        /// <summary>
        /// Returns every lead received between <paramref name="from"/> and
        /// <paramref name="to"/>, following the cursor across pages.
        /// </summary>
        public async Task<List<Lead>> GetAllLeadsAsync(DateTimeOffset from, DateTimeOffset to,
            LeadQuery query = null, CancellationToken cancellationToken = default)
        {
            var leads = new List<Lead>();
            // Ordinal comparison: lead ids that differ only by case are kept as separate leads.
            var seen = new HashSet<string>(StringComparer.Ordinal);

            // Copies the query so stepping the cursor never changes the caller's object.
            var page = new LeadQuery
            {
                PageID = query?.PageID,
                FormID = query?.FormID,
                Cursor = query?.Cursor,
                Limit = query?.Limit
            };

            while (true)
            {
                var response = await GetLeadsAsync(from, to, page, cancellationToken)
                    .ConfigureAwait(false);

                if (response == null)
                {
                    throw new InvalidOperationException("The leads API returned an empty response.");
                }

                // A response with Success false stops the whole walk; leads already gathered are
                // discarded.
                if (!response.Success)
                {
                    throw new InvalidOperationException(
                        response.Error?.ErrorMessage ?? "The leads API refused the request.");
                }

                if (response.Leads != null)
                {
                    foreach (var lead in response.Leads)
                    {
                        if (lead == null)
                        {
                            continue;
                        }

                        // A page boundary can land on the same row twice; a lead without an id
                        // can't be matched, so each one is kept.
                        if (lead.LeadID == null || seen.Add(lead.LeadID))
                        {
                            leads.Add(lead);
                        }
                    }
                }

                // Stops when no cursor comes back or the same cursor repeats, which would
                // otherwise loop forever.
                if (!response.HasMore || response.NextCursor == page.Cursor)
                {
                    return leads;
                }

                page.Cursor = response.NextCursor;
            }
        }

        // Keep the offset rather than converting to UTC, so the moment is sent
        // exactly as the caller gave it.
        private static string Moment(DateTimeOffset value)
        {
            // Example: 2024-03-05 09:30 at +02:00 becomes 2024-03-05T09:30:00.000+02:00, escaped
            // so the '+' is not read as a space.
            return Uri.EscapeDataString(value.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz",
                CultureInfo.InvariantCulture));
        }

        private static void Append(StringBuilder endpoint, string name, string value)
        {
            // Null, empty and whitespace values add no parameter at all.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            endpoint.Append('&').Append(name).Append('=').Append(Uri.EscapeDataString(value));
        }
    }
}
