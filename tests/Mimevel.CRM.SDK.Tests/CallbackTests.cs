/*
 * Checks the callback side of the SDK without a server. CallbackDispatcher turns a path and a JSON
 * body into exactly one call on a handler and reports the endpoint, an error and a suggested HTTP
 * status. StatusRecorder stands for a handler that a caller writes. LaneRecorder, built through
 * DispatchProxy, records which interface method a dispatch reaches, so every endpoint can be
 * checked without writing fourteen handlers. The other tests pin down the pure helpers: credential
 * checks for each mode, lenient payload readers that give null or empty instead of throwing, the
 * status flags, the retry schedule and the status rank.
 */
using System.Reflection;
using Mimevel.CRM.SDK.Callback;
using Xunit;

namespace Mimevel.CRM.SDK.Tests
{
    /// <summary>A handler as a caller writes one: it takes the status lane and leaves the rest to the base class.</summary>
    public class StatusRecorder : MimevelCallbackHandler
    {
        /// <summary>
        /// Each status the dispatcher passes in is added in arrival order, so a test can assert
        /// both the count and the content.
        /// </summary>
        public List<WhatsappStatus> Statuses { get; } = new();

        public override Task StatusReceivedAsync(WhatsappStatus status, CancellationToken cancellationToken = default)
        {
            Statuses.Add(status);
            return Task.CompletedTask;
        }
    }

    /// <summary>Records the name of every handler method that a dispatch calls.</summary>
    public class LaneRecorder : DispatchProxy
    {
        public List<string> Lanes { get; } = new();

        /// <summary>
        /// Every call on the proxied interface lands here; the method name is recorded and a
        /// completed task is returned, so the dispatcher's await finishes without any handler code
        /// running.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Lanes.Add(targetMethod.Name);
            return Task.CompletedTask;
        }
    }

    public class CallbackTests
    {
        [Fact]
        public async Task RoutesAWebhookPostToTheHandlersLane()
        {
            var handler = new StatusRecorder();

            // The body has a trailing comma before the closing brace and the dispatch still
            // succeeds, so the dispatcher's reader accepts trailing commas.
            var result = await new CallbackDispatcher(handler).DispatchAsync("/hooks/StatusReceived", """
                {"MessageID":"6f1c2a9e-0b5d-4c1e-9a7f-3d2b1c0e9f8a","MessageStatus":"failed","Errors":[{"code":131026,"title":"Undeliverable"}],}
                """);

            Assert.True(CallbackDispatcher.Handles("/hooks/StatusReceived"));
            Assert.True(result.Handled);
            // The reported endpoint is the canonical last segment, /StatusReceived, without the
            // /hooks prefix; a handled dispatch carries no error and suggests 200.
            Assert.Equal(("/StatusReceived", null, 200), (result.Endpoint, result.Error, result.SuggestedStatusCode));
            var status = Assert.Single(handler.Statuses);
            Assert.Equal(Guid.Parse("6f1c2a9e-0b5d-4c1e-9a7f-3d2b1c0e9f8a"), status.MessageID);
            Assert.Equal(131026, status.Errors![0].Code);
            // Read matches property names regardless of case, so messagestatus fills
            // MessageStatus.
            Assert.Equal("read", CallbackDispatcher.Read<WhatsappStatus>("""{"messagestatus":"read"}""").MessageStatus);
        }

        /// <summary>
        /// The rows show that a full URL, lower case, a trailing slash, a query that holds slashes
        /// and surrounding spaces all still resolve to the canonical name, while an unknown last
        /// segment, a blank path or a null path gives null.
        /// </summary>
        [Theory]
        [InlineData("/api/callbacks/LeadReceived", "/LeadReceived")]
        [InlineData("https://app.test/hooks/leadreceived?next=/x/y", "/LeadReceived")]
        [InlineData("/api/LeadReceived/?x=1", "/LeadReceived")]
        [InlineData(" WhatsappSent ", "/WhatsappSent")]
        [InlineData("/api/LeadReceived/Other", null)]
        [InlineData("   ", null)]
        [InlineData(null, null)]
        public void MatchEndpointFindsTheCallbackByItsLastSegment(string path, string expected)
        {
            Assert.Equal(expected, CallbackDispatcher.MatchEndpoint(path));
        }

        [Fact]
        public async Task EveryCallbackPathReachesItsOwnLane()
        {
            // The method names follow no single pattern (AutomationComplete goes to
            // AutomationCompletedAsync, AccountUpdate to AccountUpdatedAsync), so each pair is
            // written out.
            var lanes = new Dictionary<string, string>
            {
                [CallbackEndpoints.MessageReceived] = "MessageReceivedAsync",
                [CallbackEndpoints.MessageSent] = "MessageSentAsync",
                [CallbackEndpoints.StatusReceived] = "StatusReceivedAsync",
                [CallbackEndpoints.AutomationStep] = "AutomationStepAsync",
                [CallbackEndpoints.AutomationComplete] = "AutomationCompletedAsync",
                [CallbackEndpoints.UserPreferenceReceived] = "UserPreferenceReceivedAsync",
                [CallbackEndpoints.AccountUpdate] = "AccountUpdatedAsync",
                [CallbackEndpoints.TemplateComponentsUpdate] = "TemplateComponentsUpdatedAsync",
                [CallbackEndpoints.BusinessCapabilityUpdate] = "BusinessCapabilityUpdatedAsync",
                [CallbackEndpoints.AccountSettingsUpdate] = "AccountSettingsUpdatedAsync",
                [CallbackEndpoints.AutomaticEventReceived] = "AutomaticEventReceivedAsync",
                [CallbackEndpoints.TemplateStatusUpdate] = "TemplateStatusUpdatedAsync",
                [CallbackEndpoints.FlowStatusUpdate] = "FlowStatusUpdatedAsync",
                [CallbackEndpoints.LeadReceived] = "LeadReceivedAsync",
            };
            // Sorting both sides turns this into a check that All holds exactly these fourteen
            // paths, in whatever order.
            Assert.Equal(lanes.Keys.Order(), CallbackEndpoints.All.Order());

            foreach (var path in CallbackEndpoints.All)
            {
                // A fresh proxy for each path limits each recorder's list to that one dispatch.
                var handler = DispatchProxy.Create<IMimevelCallbackHandler, LaneRecorder>();

                // An empty object is enough for every payload type to be read, so a failure here
                // points to routing, not parsing.
                var result = await new CallbackDispatcher(handler).DispatchAsync("/hooks" + path, "{}");

                Assert.True(result.Handled, path);
                // The proxy is typed as the interface but is an instance of a type derived from
                // LaneRecorder, hence the cast through object; Single proves that one method and
                // no other ran.
                Assert.Equal(lanes[path], Assert.Single(((LaneRecorder)(object)handler).Lanes));
            }
        }

        /// <summary>
        /// A blank body gives EmptyBody, a MessageID that is not a Guid makes the whole body
        /// Unreadable, and an unknown path gives UnknownEndpoint; each gives a non-null error, the
        /// listed code and no handler call.
        /// </summary>
        [Theory]
        [InlineData("/StatusReceived", " ", CallbackDispatchStatus.EmptyBody, 400)]
        [InlineData("/StatusReceived", """{"MessageID":"not-a-guid"}""", CallbackDispatchStatus.Unreadable, 400)]
        [InlineData("/Unknown", "{}", CallbackDispatchStatus.UnknownEndpoint, 404)]
        public async Task AnEmptyUnreadableOrUnknownCallbackIsNotHandled(string path, string json, CallbackDispatchStatus status, int code)
        {
            var handler = new StatusRecorder();

            var result = await new CallbackDispatcher(handler).DispatchAsync(path, json);

            Assert.Equal((status, code, false), (result.Status, result.SuggestedStatusCode, result.Handled));
            Assert.NotNull(result.Error);
            Assert.Empty(handler.Statuses);
        }

        /// <summary>
        /// In these rows, no mode or none accepts without credentials. Basic accepts the
        /// Authorization header with its scheme in any case and extra spaces around the value, and
        /// rejects a different encoded value, text that is not Base64, or no header. Header mode
        /// needs an exact, case-sensitive value and a non-empty name. Query mode needs the exact
        /// query value and fails without a name.
        /// </summary>
        [Theory]
        [InlineData("none", null, null, null, null, true)]
        [InlineData(null, null, null, null, null, true)]
        [InlineData("basic", "svc", "k3y", "Basic c3ZjOmszeQ==", null, true)]
        [InlineData("basic", "svc", "k3y", "basic   c3ZjOmszeQ== ", null, true)]
        [InlineData(" Basic ", "svc", "k3y", "Basic c3ZjOndyb25n", null, false)]
        [InlineData("basic", "svc", "k3y", "Basic not-base64!", null, false)]
        [InlineData("basic", "svc", "k3y", null, null, false)]
        [InlineData("header", "X-Key", "k3y", "k3y", null, true)]
        [InlineData("header", "X-Key", "k3y", "k3Y", null, false)]
        [InlineData("header", "", "k3y", "k3y", null, false)]
        [InlineData("query", "key", "k3y", null, "k3y", true)]
        [InlineData("query", "key", "k3y", "k3y", "k3y-", false)]
        [InlineData("query", null, "k3y", null, "k3y", false)]
        [InlineData("hmac", "x", "y", null, null, true)]
        public void ChecksTheCredentialsOfEachMode(string mode, string name, string key, string header, string query, bool valid)
        {
            var validator = new CallbackAuthValidator(mode, name, key);

            // The header lookup returns the same value for both Authorization and the configured
            // name, so the query row with a matching header but a wrong query value shows that
            // query mode ignores headers.
            Assert.Equal(valid, validator.IsValid(h => h == "Authorization" || h == name ? header : null, q => q == name ? query : null));
        }

        [Fact]
        public void ReadsWhatACallbackCarries()
        {
            var data = CallbackPayload.ParseInteractiveData("""{"Type":"button_reply","Buttons":{"Button1":{"ID":"yes","Text":"Yes"}}}""");
            // Reply holds a JSON object encoded as a string inside the JSON, which
            // ReplyAsInteractive reads into an id and a title.
            var step = CallbackDispatcher.Read<AutomationStepCallback>("""{"StepID":3,"Reply":"{\"id\":\"opt-2\",\"title\":\"Tuesday\"}"}""");
            // Body is likewise a JSON array inside a string, and Replies returns its items in
            // order.
            var complete = CallbackDispatcher.Read<AutomationCompleteCallback>("""{"Status":"Done","Body":"[\"Thandi\",\"Tuesday\"]"}""");
            var reply = step.ReplyAsInteractive()!;

            Assert.Equal("yes", data!.Buttons!.Button1!.ID);
            Assert.Equal("https://x.test/a.png", CallbackPayload.ParseMedia("""{"FileUrl":"https://x.test/a.png"}""")!.FileUrl);
            // The mixed casing of the property names does not stop Latitude from being read.
            Assert.Equal(-33.9, CallbackPayload.ParseLocation("""{"Latitude":-33.9,"longitude":18.4}""")!.Latitude);
            Assert.Equal("Yes", CallbackPayload.ParseInteractiveReply("""{"id":"yes","title":"Yes"}""")!.Title);
            // ParseFlowResponse accepts a comment inside the JSON and returns each property as a
            // JsonElement keyed by its name.
            Assert.Equal("21km", CallbackPayload.ParseFlowResponse("""{"distance":"21km", /* note */ "flow_token":"t"}""")["distance"].GetString());
            Assert.Equal(("opt-2", "Tuesday"), (reply.ID, reply.Title));
            Assert.Equal(new[] { "Thandi", "Tuesday" }, complete.Replies());
        }

        [Fact]
        public void LenientReadersGiveNullOrEmptyForWhatTheyCannotRead()
        {
            // ParseMedia also finds a media object nested under Media, and gives null for a
            // payload of another type that has none.
            Assert.Equal("b.pdf", CallbackPayload.ParseMedia("""{"Type":"media","Media":{"FileName":"b.pdf"}}""")!.FileName);
            Assert.Null(CallbackPayload.ParseMedia("""{"Type":"button"}"""));
            // An interactive reply without an id is not read.
            Assert.Null(CallbackPayload.ParseInteractiveReply("""{"title":"Yes"}"""));
            // Null, blank, malformed JSON and the JSON literal null all give null rather than an
            // exception.
            Assert.All(new[] { null, " ", "{oops", "null" }, json => Assert.Null(CallbackPayload.Parse<LocationContent>(json)));
            // A JSON array is not an object, so no flow fields come back.
            Assert.Empty(CallbackPayload.ParseFlowResponse("[1,2]"));
            // Replies needs a JSON array; an object, a blank body or the literal null each yield
            // an empty array.
            Assert.Empty(new AutomationCompleteCallback { Body = """{"a":"b"}""" }.Replies());
            Assert.Empty(new AutomationCompleteCallback { Body = " " }.Replies());
            Assert.Empty(new AutomationCompleteCallback { Body = "null" }.Replies());
        }

        [Fact]
        public void TheIsFlagsFollowTheirStatuses()
        {
            // Failure covers failed, bounced and complained in any case; read and a null status
            // are not failures.
            Assert.Equal(new[] { true, true, true, false, false },
                new[] { "FAILED", "bounced", "Complained", "read", null }.Select(s => new WhatsappStatus { MessageStatus = s }.IsFailure));
            // Only the three reply types count as replies; a plain button type does not.
            Assert.Equal(new[] { true, true, true, false },
                new[] { "button_reply", "LIST_REPLY", "nfm_reply", "button" }.Select(t => new InteractiveCallbackData { Type = t }.IsReply));
            // Done, failed and expired each set their own flag in any case, and a running
            // automation sets none.
            Assert.Equal(new[] { (true, false, false), (false, true, false), (false, false, true), (false, false, false) },
                new[] { "Done", "failed", "EXPIRED", "Running" }.Select(s => new AutomationCompleteCallback { Status = s })
                    .Select(c => (c.IsComplete, c.IsFailed, c.IsExpired)));
            // Unlike the flags above, IsAdverse is case-sensitive in these rows: account_deleted
            // in lower case gives false, and PHONE_NUMBER_REMOVED is not adverse.
            Assert.Equal(new[] { true, true, true, true, false, false },
                new[] { "ACCOUNT_VIOLATION", "ACCOUNT_RESTRICTION", "DISABLED_UPDATE", "ACCOUNT_DELETED", "PHONE_NUMBER_REMOVED", "account_deleted" }
                    .Select(e => new AccountUpdateData { Event = e }.IsAdverse));
            // A category of Marketing_Messages counts as marketing and utility does not; approved
            // and published count as sendable in any case, while pending and draft do not.
            Assert.True(new UserPreferenceData { Category = "Marketing_Messages" }.IsMarketing);
            Assert.False(new UserPreferenceData { Category = "utility" }.IsMarketing);
            Assert.True(new TemplateStatusData { Status = "approved" }.IsSendable);
            Assert.False(new TemplateStatusData { Status = "PENDING" }.IsSendable);
            Assert.True(new FlowStatusData { Status = "Published" }.IsSendable);
            Assert.False(new FlowStatusData { Status = "DRAFT" }.IsSendable);
            // A new step reports AdvancedAutomatically as true by default.
            Assert.True(new AutomationStepCallback().AdvancedAutomatically);
        }

        [Fact]
        public void FollowsTheDeliveryRules()
        {
            // Attempts 1 and 2 wait nothing, attempt 3 waits one minute and attempt 9 waits seven
            // minutes before sending.
            Assert.Equal(new[] { 0.0, 0, 1, 7 }, new[] { 1, 2, 3, 9 }.Select(a => CallbackDelivery.DelayBeforeAttempt(a).TotalMinutes));
            // An attempt number past MaxAttempts has no delay and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => CallbackDelivery.DelayBeforeAttempt(CallbackDelivery.MaxAttempts + 1));
            // Adding up the delay before every attempt from 1 to MaxAttempts gives exactly
            // RetryWindow, so the schedule and the window must change together.
            Assert.Equal(CallbackDelivery.RetryWindow,
                TimeSpan.FromTicks(Enumerable.Range(1, CallbackDelivery.MaxAttempts).Sum(a => CallbackDelivery.DelayBeforeAttempt(a).Ticks)));
            // Only codes from 200 through 299 count as delivered.
            Assert.Equal(new[] { false, true, true, false }, new[] { 199, 200, 299, 300 }.Select(CallbackDelivery.IsDelivered));
            // 404 and 405 stop the retries; 410 and 500 do not.
            Assert.Equal(new[] { true, true, false, false }, new[] { 404, 405, 410, 500 }.Select(CallbackDelivery.IsTerminal));
        }

        [Fact]
        public void RanksStatusesInLifecycleOrder()
        {
            // Rank rises through queued 1, sent 2, delivered 3 and read 4; every failure status is
            // 5, and null, empty or unknown text is 0, in any case.
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 4, 5, 5, 5, 0 },
                new[] { null, "", "queued", "SENT", "Delivered", "read", "failed", "Bounced", "complained", "offer" }.Select(MessageStatuses.Rank));
        }
    }
}
