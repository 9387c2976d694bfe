/*
 * Exercises the three HTTP clients against RecordingHandler, which the tests load with canned
 * answers and then read back for each request's method, route and body. Each test checks both
 * directions. One is what a client sends: a route under api/v4.0/CRMApi, an HTTP method, a
 * camel-case JSON body and an escaped query. The other is how it reads the answer, including token
 * reuse, the refresh margin of about an hour and the exception a refused call throws. The last two
 * tests go through dependency injection instead, checking that each registration keeps its own
 * base address and that a registered callback handler is the one its dispatcher reaches.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Mimevel.CRM.SDK.Callback;
using Mimevel.CRM.SDK.Models;
using Xunit;

namespace Mimevel.CRM.SDK.Tests
{
    public class ClientTests
    {
        private const string Phone = "27820000001";
        private const string MessageId = "6f1c2a9e-0b5d-4c1e-9a7f-3d2b1c0e9f8a";
        /// <summary>
        /// Double-dollar raw strings keep the JSON braces literal and use {{...}} for
        /// interpolation; this successful send answer is reused by several tests.
        /// </summary>
        private const string Sent = $$"""{"success":true,"toID":"{{Phone}}","messageID":"{{MessageId}}","messageStatus":"sent"}""";
        private static readonly AuthenticationModel Credentials = new() { ApiKey = "key", ApiSecret = "secret" };

        /// <summary>
        /// The expiry is set relative to now, so each test chooses how long the token still has to
        /// run.
        /// </summary>
        private static string TokenJson(string data, TimeSpan left) =>
            JsonSerializer.Serialize(new { tokenData = data, expires = DateTime.UtcNow + left });

        // The WhatsApp and leads clients share MimevelApiClient's code; the messaging client has its own.
        private static dynamic Create(string kind, HttpClient http) => kind switch
        {
            "Whatsapp" => new MimevelWhatsappClient(http),
            "Leads" => new MimevelLeadsClient(http),
            _ => new MimevelMessagingClient(http),
        };

        [Theory]
        [InlineData("Whatsapp", "Whatsapp")]
        [InlineData("Leads", "Whatsapp")]
        [InlineData("Messaging", "Messaging")]
        public async Task SignsInThroughItsRouteAndKeepsTheToken(string kind, string route)
        {
            // Answer returns the handler, so answers can be chained, and the tests below rely on
            // them being used in order.
            var handler = new RecordingHandler().Answer(TokenJson("t1", TimeSpan.FromDays(1)));
            var http = handler.Client();
            // Create returns dynamic, so calls on the client are bound at run time, and the typed
            // locals below convert its results.
            var client = Create(kind, http);

            // Signing in and then ensuring sign-in with a day left makes a single request, and
            // EnsureAuthenticatedAsync hands back the same Token instance.
            Token token = await client.AuthenticateAsync(Credentials);
            Token again = await client.EnsureAuthenticatedAsync(Credentials);

            var (request, body) = Assert.Single(handler.Requests);
            Assert.Equal(HttpMethod.Post, request.Method);
            // The leads client signs in through the Whatsapp route.
            Assert.Equal($"api/v4.0/CRMApi/{route}/Authenticate", handler.LastRoute);
            // Credentials go out as camel-case JSON.
            Assert.Equal("""{"apiKey":"key","apiSecret":"secret"}""", body);
            Assert.Same(token, again);
            Assert.Same(token, client.CurrentToken);
            // A successful sign-in sets the bearer header in the HttpClient's default headers, and
            // SetBearerToken replaces it.
            Assert.Equal("Bearer t1", http.DefaultRequestHeaders.Authorization!.ToString());
            client.SetBearerToken("t2");
            Assert.Equal("Bearer t2", http.DefaultRequestHeaders.Authorization!.ToString());
        }

        /// <summary>
        /// With 59 minutes left, the second EnsureAuthenticatedAsync signs in again and returns t2;
        /// with 61 minutes left it keeps t1 and makes one request, so the margin lies between the
        /// two.
        /// </summary>
        [Theory]
        [InlineData("Whatsapp", 59, 2)]
        [InlineData("Whatsapp", 61, 1)]
        [InlineData("Messaging", 59, 2)]
        [InlineData("Messaging", 61, 1)]
        public async Task EnsureAuthenticatedSignsInAgainWithUnderAnHourLeft(string kind, int minutesLeft, int signIns)
        {
            var handler = new RecordingHandler()
                .Answer(TokenJson("t1", TimeSpan.FromMinutes(minutesLeft)))
                .Answer(TokenJson("t2", TimeSpan.FromDays(1)));
            var client = Create(kind, handler.Client());

            await client.EnsureAuthenticatedAsync(Credentials);
            Token token = await client.EnsureAuthenticatedAsync(Credentials);

            Assert.Equal(signIns, handler.Requests.Count);
            Assert.Equal(signIns == 1 ? "t1" : "t2", token.TokenData);
        }

        [Theory]
        [InlineData("Whatsapp")]
        [InlineData("Messaging")]
        public async Task ATokenAnswerWithoutTokenDataChangesNeitherTokenNorHeader(string kind)
        {
            // The second answer has an expiry but no tokenData.
            var handler = new RecordingHandler()
                .Answer(TokenJson("t1", TimeSpan.FromDays(1)))
                .Answer("""{"expires":"2030-01-01T00:00:00Z"}""");
            var http = handler.Client();
            var client = Create(kind, http);

            Token first = await client.AuthenticateAsync(Credentials);
            Token empty = await client.AuthenticateAsync(Credentials);

            // The token is still returned with its data null, but it replaces neither CurrentToken
            // nor the header.
            Assert.Null(empty.TokenData);
            Assert.Same(first, client.CurrentToken);
            Assert.Equal("Bearer t1", http.DefaultRequestHeaders.Authorization!.ToString());
        }

        [Theory]
        [InlineData("Whatsapp")]
        [InlineData("Messaging")]
        public async Task TestAsksItsRouteAndReturnsTheText(string kind)
        {
            var handler = new RecordingHandler().Answer("Authorized to send");

            // TestAsync is a GET whose plain-text answer is returned unchanged.
            string answer = await Create(kind, handler.Client()).TestAsync();

            Assert.Equal("Authorized to send", answer);
            Assert.Equal(HttpMethod.Get, handler.Requests[0].Request.Method);
            Assert.Equal($"api/v4.0/CRMApi/{kind}/Test", handler.LastRoute);
        }

        [Fact]
        public async Task SendsEveryKindOfWhatsappMessageToItsRoute()
        {
            var handler = new RecordingHandler().Answer(Sent);
            var client = new MimevelWhatsappClient(handler.Client());
            var template = new TemplateMessage { Name = "order_ready", BodyParamaters = [new() { Name = "firstName", Value = "Thandi" }] };
            // One answer is queued for ten sends, so the test relies on the handler giving the
            // last answer again; each entry pairs a route with the call that should reach it.
            var sends = new (string Endpoint, Func<Task<ApiResult>> Send)[]
            {
                ("SendMessage", () => client.SendMessageAsync(new WhatsAppMessage { To = Phone, Message = "Hi" })),
                ("SendMediaMessage", () => client.SendMediaMessageAsync(new WhatsappMediaMessage { To = Phone, Media = new() { FileUrl = "https://x.test/a.png" } })),
                ("SendButtonMessage", () => client.SendButtonMessageAsync(new WhatsappButtonMessage { To = Phone, Buttons = new() { Button1 = new() { ID = "yes" } } })),
                ("SendListMessage", () => client.SendListMessageAsync(new WhatsappListMessage { To = Phone, List = new() { Button = "Pick" } })),
                ("SendFlowMessage", () => client.SendFlowMessageAsync(new WhatsappFlowMessage { To = Phone, Flow = new() { FlowID = "7" } })),
                ("SendTemplateMessage", () => client.SendTemplateMessageAsync(new WhatsappTemplateMessage { To = Phone, Template = template })),
                ("SendDocuGenMessage", () => client.SendDocuGenMessageAsync(new SendGenDocMessage { To = Phone, Message = "Quote", DocumentName = "quote" })),
                ("SendAuthenticationMessage", () => client.SendAuthenticationMessage(new WhatsappAuthenticationMessage { To = Phone, Code = "012345" })),
                ("SendCarouselMessage", () => client.SendCarouselMessageAsync(new SendCarouselMessage { To = Phone, Message = "Pick one" })),
                ("SendUrlMessage", () => client.SendUrlMessageAsync(new SendUrlMessage { To = Phone, Url = new() { Url = "https://x.test" } })),
            };

            foreach (var (endpoint, send) in sends)
            {
                var result = await send();

                // Requests[^1] is the request this send just made.
                Assert.Equal("api/v4.0/CRMApi/Whatsapp/" + endpoint, handler.LastRoute);
                Assert.Equal(HttpMethod.Post, handler.Requests[^1].Request.Method);
                // Every body carries the recipient under the camel-case key to.
                Assert.Contains($"\"to\":\"{Phone}\"", handler.Requests[^1].Body);
                Assert.Equal((true, Guid.Parse(MessageId), "sent"), (result.Success, result.MessageID, result.MessageStatus));
            }

            // Index 5 is the SendTemplateMessage entry; the template goes out by name, with its
            // values under the bodyParamaters spelling.
            Assert.Contains("\"template\":{\"name\":\"order_ready\",", handler.Requests[5].Body);
            Assert.Contains("\"bodyParamaters\":[{\"name\":\"firstName\",\"value\":\"Thandi\"}]", handler.Requests[5].Body);
        }

        [Fact]
        public async Task StartsAnAutomationAndReadsItsDefinition()
        {
            var handler = new RecordingHandler()
                .Answer(Sent)
                .Answer("""{"parameters":["firstName"],"name":"Reminder","createdDate":"2026-09-01T08:00:00Z"}""");
            var client = new MimevelWhatsappClient(handler.Client());

            var started = await client.StartAutomation(new StartAutomationModel
            {
                AutomationID = "a 1", To = Phone, Parameters = new() { ["firstName"] = "Thandi" }
            });
            var definition = await client.DefineAutomationAsync("a 1");

            Assert.True(started.Success);
            // The exact match shows that the body holds only the three properties that were set,
            // and that the parameters dictionary keeps its keys as given.
            Assert.Equal($$$"""{"automationID":"a 1","to":"{{{Phone}}}","parameters":{"firstName":"Thandi"}}""", handler.Requests[0].Body);
            // The id goes in the automationid query parameter, with its space escaped as %20.
            Assert.Equal("api/v4.0/CRMApi/Whatsapp/DefineAutomation?automationid=a%201", handler.LastRoute);
            // The lower-case parameters property of the answer maps to the member of the same
            // name.
            Assert.Equal(new[] { "firstName" }, definition.parameters);
            Assert.Equal("Reminder", definition.Name);
        }

        [Theory]
        [InlineData("Whatsapp")]
        [InlineData("Messaging")]
        public async Task ReadsTemplatesAndTheirParameters(string kind)
        {
            // The first answer serves GetTemplates and the second GetTemplateParameters.
            var handler = new RecordingHandler()
                .Answer("""[{"name":"order_ready","status":"APPROVED","sendable":true,"parameters":{"body":["firstName"]}}]""")
                .Answer("""{"header":[],"body":["firstName","orderNumber"]}""");
            var client = Create(kind, handler.Client());

            List<TemplateModel> templates = await client.GetTemplatesAsync();
            Assert.Equal($"api/v4.0/CRMApi/{kind}/GetTemplates", handler.LastRoute);
            WhatsappDBParameters parameters = await client.GetTemplateParametersAsync("order ready");
            Assert.Equal($"api/v4.0/CRMApi/{kind}/GetTemplateParameters?templatename=order%20ready", handler.LastRoute);

            Assert.True(Assert.Single(templates).Sendable);
            Assert.Equal(new[] { "firstName" }, templates[0].Parameters!.Body);
            Assert.Equal(new[] { "firstName", "orderNumber" }, parameters.Body);
        }

        [Fact]
        public async Task ReadsAndUpdatesTheBusinessProfile()
        {
            var handler = new RecordingHandler().Answer("""{"about":"Bikes","websites":["https://x.test"]}""").Answer("""{"success":true}""");
            var client = new MimevelWhatsappClient(handler.Client());

            var profile = await client.GetBusinessProfileAsync();
            // Getting the business profile is a POST whose body is an empty JSON object.
            Assert.Equal(("api/v4.0/CRMApi/Whatsapp/GetBusinessProfile", "{}"), (handler.LastRoute, handler.Requests[0].Body));
            var updated = await client.UpdateProfileAsync(new WhatsAppProfile { About = "Runs" });

            Assert.Equal("Bikes", profile.About);
            Assert.Equal("api/v4.0/CRMApi/Whatsapp/UpdateProfile", handler.LastRoute);
            // Only the field that was set needs to appear in the update body.
            Assert.Contains("\"about\":\"Runs\"", handler.Requests[1].Body);
            Assert.True(updated.Success);
        }

        [Fact]
        public async Task SendsAMultiChannelTemplateAndReadsItsStatus()
        {
            var handler = new RecordingHandler()
                .Answer(Sent)
                .Answer($$"""{"success":true,"messageID":"{{MessageId}}","toID":"a@b.test","messageStatus":"queued","scheduled":true}""");
            var client = new MimevelMessagingClient(handler.Client());

            // The messaging route accepts an e-mail address as the recipient, and e-mail options
            // travel with the template.
            var sent = await client.SendTemplateMessageAsync(new MessagingTemplateMessage
            {
                To = "a@b.test",
                Template = new MessagingTemplate { Name = "order_ready", Parameters = [new() { Name = "firstName", Value = "T" }] },
                Email = new MessagingEmailOptions { Subject = "Ready" }
            });
            Assert.Equal("api/v4.0/CRMApi/Messaging/SendTemplateMessage", handler.LastRoute);
            // MessageID is nullable, and the status lookup needs its value.
            var status = await client.GetMessageStatusAsync(sent.MessageID!.Value);

            // The messaging template puts its values under parameters, where the WhatsApp one uses
            // bodyParamaters.
            Assert.Contains("\"template\":{\"name\":\"order_ready\",\"parameters\":[{\"name\":\"firstName\",\"value\":\"T\"}]}", handler.Requests[0].Body);
            // The status lookup is a GET with the id in the messageId query parameter.
            Assert.Equal($"api/v4.0/CRMApi/Messaging/MessageStatus?messageId={MessageId}", handler.LastRoute);
            Assert.Equal(("queued", true), (status.MessageStatus, status.Scheduled));
        }

        /// <summary>
        /// A 401 marks the exception unauthorized and a 429 rate-limited, each with a hint in the
        /// message; a 500 sets neither, and the message names the endpoint and status before the
        /// body.
        /// </summary>
        [Theory]
        [InlineData("Whatsapp", HttpStatusCode.Unauthorized, true, false, " The token is missing, expired or not valid")]
        [InlineData("Whatsapp", (HttpStatusCode)429, false, true, " Authenticate is limited to 5 attempts a minute")]
        [InlineData("Messaging", HttpStatusCode.InternalServerError, false, false, "GetTemplates failed with 500 InternalServerError. Response: ")]
        public async Task ARefusedCallThrowsWithItsEndpointStatusAndBody(string kind, HttpStatusCode status, bool unauthorized, bool rateLimited, string hint)
        {
            // A 600-character body is longer than the 512 characters that the message keeps.
            var body = new string('x', 600);
            var handler = new RecordingHandler().Answer(body, status);

            // The result of the dynamic call is cast to Task so that ThrowsAsync can await it.
            var exception = await Assert.ThrowsAsync<MimevelApiException>(() => (Task)Create(kind, handler.Client()).GetTemplatesAsync());

            // The exception keeps the whole body, while its message ends with only the first 512
            // characters and an ellipsis.
            Assert.Equal(("GetTemplates", status, body), (exception.Endpoint, exception.StatusCode, exception.ResponseBody));
            Assert.Equal((unauthorized, rateLimited), (exception.IsUnauthorized, exception.IsRateLimited));
            Assert.Contains(hint, exception.Message);
            Assert.EndsWith(" Response: " + new string('x', 512) + "...", exception.Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task RegistersEachClientOnItsConfiguredBaseAddress(bool configureDelegates)
        {
            // One handler serves all three registrations, and its single answer is given again for
            // each call.
            var handler = new RecordingHandler().Answer("""{"success":true}""");
            // Each row registers the WhatsApp and leads clients either with a base-address string
            // or with a delegate that sets BaseAddress, and both ways must give the same result.
            var services = new ServiceCollection();
            (configureDelegates
                ? services.AddMimevelWhatsappClient((_, http) => http.BaseAddress = new Uri("http://whatsapp.test/"))
                : services.AddMimevelWhatsappClient("http://whatsapp.test/")).ConfigurePrimaryHttpMessageHandler(() => handler);
            // ConfigurePrimaryHttpMessageHandler swaps the network for the recording handler while
            // each client keeps its own base address.
            services.AddMimevelMessagingClient("http://messaging.test/").ConfigurePrimaryHttpMessageHandler(() => handler);
            (configureDelegates
                ? services.AddMimevelLeadsClient((_, http) => http.BaseAddress = new Uri("http://leads.test/"))
                : services.AddMimevelLeadsClient("http://leads.test/")).ConfigurePrimaryHttpMessageHandler(() => handler);
            using var provider = services.BuildServiceProvider();

            await provider.GetRequiredService<IMimevelWhatsappClient>().TestAsync();
            await provider.GetRequiredService<IMimevelMessagingClient>().TestAsync();
            // The leads call uses the Leads/GetLeads route; GetLeftPart below cuts off its query,
            // so only scheme, host and path are compared.
            await provider.GetRequiredService<IMimevelLeadsClient>().GetLeadsAsync(DateTimeOffset.UnixEpoch, DateTimeOffset.UnixEpoch);

            Assert.Equal(
                new[]
                {
                    "http://whatsapp.test/api/v4.0/CRMApi/Whatsapp/Test",
                    "http://messaging.test/api/v4.0/CRMApi/Messaging/Test",
                    "http://leads.test/api/v4.0/CRMApi/Leads/GetLeads"
                },
                handler.Requests.Select(r => r.Request.RequestUri!.GetLeftPart(UriPartial.Path)));
        }

        [Fact]
        public async Task RegistersACallbackHandlerThatItsDispatcherReaches()
        {
            // AddMimevelCallbackHandler registers the handler and a CallbackDispatcher that can be
            // resolved from a scope.
            using var provider = new ServiceCollection().AddMimevelCallbackHandler<StatusRecorder>().BuildServiceProvider();
            using var scope = provider.CreateScope();

            var result = await scope.ServiceProvider.GetRequiredService<CallbackDispatcher>()
                .DispatchAsync("/StatusReceived", """{"MessageStatus":"read"}""");

            Assert.True(result.Handled);
            // The cast and the single recorded status hold only if the scope returns the same
            // handler instance that the dispatcher received.
            var handler = (StatusRecorder)scope.ServiceProvider.GetRequiredService<IMimevelCallbackHandler>();
            Assert.Equal("read", Assert.Single(handler.Statuses).MessageStatus);
        }
    }
}
