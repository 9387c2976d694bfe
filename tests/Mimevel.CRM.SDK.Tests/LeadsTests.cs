/*
 * Tests of MimevelLeadsClient, each run against a RecordingHandler that replies with queued JSON
 * (repeating the last reply) and records every request. The tests check the route the client
 * builds from a date range and a LeadQuery, the case-insensitive field lookups on a lead, the
 * cursor walk across pages with its de-duplication, and the exceptions for refused or empty pages.
 */
using Mimevel.CRM.SDK.Models;
using Xunit;

namespace Mimevel.CRM.SDK.Tests
{
    public class LeadsTests
    {
        /// <summary>
        /// The +02:00 offset is expected to stay in the route, URL-encoded as %2B02%3A00, rather
        /// than being converted to UTC.
        /// </summary>
        private static readonly DateTimeOffset From = new(2024, 3, 5, 9, 30, 0, TimeSpan.FromHours(2));
        private static readonly DateTimeOffset Until = new(2024, 3, 6, 0, 0, 0, TimeSpan.Zero);

        [Fact]
        public async Task ReadsOnePageOfLeadsWithFilters()
        {
            // A lower-case field with null Values comes before the capitalised one, so the lookups
            // below must ignore case and still return the field that has values.
            var handler = new RecordingHandler().Answer("""
                {"success":true,"NextCursor":"c2","Leads":[{"LeadID":"L1","Fields":[
                  {"Name":"model","Values":null},{"Name":"Model","Values":["Gravel","Road"]}]}]}
                """);
            var client = new MimevelLeadsClient(handler.Client());

            // The expected route has no formId because FormID is only whitespace, while PageID "P
            // 1" is encoded as P%201.
            var page = await client.GetLeadsAsync(From, Until, new LeadQuery { PageID = "P 1", FormID = " ", Cursor = "c1", Limit = 2 });

            Assert.Equal(
                "api/v4.0/CRMApi/Leads/GetLeads?from=2024-03-05T09%3A30%3A00.000%2B02%3A00" +
                "&to=2024-03-06T00%3A00%3A00.000%2B00%3A00&pageId=P%201&cursor=c1&limit=2",
                handler.LastRoute);
            // HasMore is expected because NextCursor "c2" is non-empty.
            Assert.True(page.HasMore);
            var lead = Assert.Single(page.Leads);
            Assert.Equal("Gravel", lead.GetValue("MODEL"));
            Assert.Equal(new[] { "Gravel", "Road" }, lead.GetValues("model"));
            Assert.Null(lead.GetValue("email"));
            Assert.Empty(lead.GetValues("email"));
        }

        [Fact]
        public async Task ReadsEveryPageKeepingEachLeadOnceWithoutChangingTheQuery()
        {
            // Page two repeats L2, which is kept once, and adds "l2", which is kept because IDs
            // are compared by case. It also has a null entry, which is dropped, and two leads
            // without an ID, which are both kept.
            var handler = new RecordingHandler()
                .Answer("""{"success":true,"Leads":[{"LeadID":"L1"},{"LeadID":"L2"}],"NextCursor":"c2"}""")
                .Answer("""{"success":true,"Leads":[{"LeadID":"L2"},{"LeadID":"l2"},null,{"FullName":"A"},{"LeadID":null,"FullName":"B"}],"NextCursor":"c3"}""")
                .Answer("""{"success":true,"Leads":[{"LeadID":"L4"}],"NextCursor":""}""");
            var query = new LeadQuery { FormID = "F1", Limit = 2 };

            var leads = await new MimevelLeadsClient(handler.Client()).GetAllLeadsAsync(From, Until, query);

            Assert.Equal(new[] { "L1", "L2", "l2", null, null, "L4" }, leads.Select(lead => lead.LeadID));
            // The queries are compared from "&formId" onward, so the date part is skipped; the
            // cursor is first absent and then c2 and c3, and the limit stays 2.
            Assert.Equal(
                new[] { "&formId=F1&limit=2", "&formId=F1&cursor=c2&limit=2", "&formId=F1&cursor=c3&limit=2" },
                handler.Requests.Select(r => r.Request.RequestUri!.Query[r.Request.RequestUri.Query.IndexOf("&formId")..]));
            Assert.Null(query.Cursor);
        }

        [Fact]
        public async Task ARepeatedCursorEndsTheWalk()
        {
            // The repeated cursor c1 stops the walk after two requests, so the third reply is
            // never read.
            var handler = new RecordingHandler()
                .Answer("""{"success":true,"Leads":[{"LeadID":"L1"}],"NextCursor":"c1"}""")
                .Answer("""{"success":true,"Leads":[{"LeadID":"L1"}],"NextCursor":"c1"}""")
                .Answer("""{"success":true,"Leads":[{"LeadID":"L9"}],"NextCursor":""}""");

            var leads = await new MimevelLeadsClient(handler.Client()).GetAllLeadsAsync(From, Until);

            Assert.Equal(2, handler.Requests.Count);
            Assert.Single(leads);
        }

        [Theory]
        [InlineData("""{"success":false,"error":{"errorCode":400,"errorMessage":"Bad range"}}""", "Bad range")]
        [InlineData("""{"success":false}""", "The leads API refused the request.")]
        [InlineData("null", "The leads API returned an empty response.")]
        public async Task ARefusedOrEmptyPageThrows(string answer, string message)
        {
            // The first page succeeds with a cursor, so the answer under test is read by the
            // second request.
            var handler = new RecordingHandler().Answer("""{"success":true,"Leads":[{"LeadID":"L1"}],"NextCursor":"c1"}""").Answer(answer);

            var exception = await Assert.ThrowsAsync<InvalidOperationException>(
                () => new MimevelLeadsClient(handler.Client()).GetAllLeadsAsync(From, Until));

            Assert.Equal(message, exception.Message);
        }
    }
}
