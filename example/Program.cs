// A caller of the SDK: registers the three clients and a callback handler, signs in, sends one
// WhatsApp message, reads its status and counts last month's leads, then serves callbacks.
using Mimevel.CRM.SDK;
using Mimevel.CRM.SDK.Callback;
using Mimevel.CRM.SDK.Models;

// Builds a web host that first uses the SDK clients once at startup and then serves callback
// posts. All three clients share one base URL, and inside a service scope each signs in with the
// same configured key and secret before any call, because each keeps its own token. The id in the
// send result feeds the status lookup. Only MimevelApiException is caught, so any other failure
// ends the program before the host runs. The callback route checks credentials first, then passes
// the raw path and body to the dispatcher, which picks the PrintingHandler method and the status
// code for the reply.
var builder = WebApplication.CreateBuilder(args);
// Keeps the per-request information logs of the HTTP clients out of the console; warnings and
// errors still show.
builder.Logging.AddFilter("System.Net.Http", LogLevel.Warning);
var config = builder.Configuration;
// Without this setting, every client points at a local address on port 5080.
var baseUrl = config["Mimevel:BaseUrl"] ?? "http://127.0.0.1:5080/";
builder.Services.AddMimevelWhatsappClient(baseUrl);
builder.Services.AddMimevelMessagingClient(baseUrl);
builder.Services.AddMimevelLeadsClient(baseUrl);
builder.Services.AddMimevelCallbackHandler<PrintingHandler>();
var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var whatsapp = scope.ServiceProvider.GetRequiredService<IMimevelWhatsappClient>();
    var messaging = scope.ServiceProvider.GetRequiredService<IMimevelMessagingClient>();
    var leads = scope.ServiceProvider.GetRequiredService<IMimevelLeadsClient>();
    // A missing setting leaves the key or secret null, and nothing checks it before sign-in.
    var credentials = new AuthenticationModel { ApiKey = config["Mimevel:ApiKey"], ApiSecret = config["Mimevel:ApiSecret"] };
    try
    {
        await whatsapp.EnsureAuthenticatedAsync(credentials);
        await messaging.EnsureAuthenticatedAsync(credentials);
        // The leads client signs in through the WhatsApp Authenticate route, but it still needs
        // its own call so that its own HttpClient carries a bearer token.
        await leads.EnsureAuthenticatedAsync(credentials);

        var sent = await whatsapp.SendMessageAsync(new WhatsAppMessage
        {
            To = config["Send:To"],
            Message = config["Send:Text"],
            SentBy = "Mimevel.CRM.SDK example"
        });
        Console.WriteLine($"Sent: success {sent.Success}, message {sent.MessageID}, status {sent.MessageStatus} {sent.Error?.ErrorMessage}");

        // MessageID is null when the send was refused, so the status lookup runs only for an
        // accepted message.
        if (sent.MessageID is Guid messageId)
        {
            var status = await messaging.GetMessageStatusAsync(messageId);
            // The u format prints the date in universal sortable form; a null SentDate, as for a
            // queued message, prints nothing.
            Console.WriteLine($"Status of {status.MessageID}: {status.MessageStatus}, sent {status.SentDate:u}");
        }

        // The window runs from 30 days before now up to now, both with the local offset.
        var received = await leads.GetAllLeadsAsync(DateTimeOffset.Now.AddDays(-30), DateTimeOffset.Now);
        Console.WriteLine($"Leads received in the last 30 days: {received.Count}");
    }
    catch (MimevelApiException exception)
    {
        // Only the API's own exception is caught, so a refused call still lets the program go on
        // to map the callback route.
        Console.WriteLine(exception.Message);
    }
}

// The validator is built once; in the tests, a missing or none mode lets every post through.
var validator = new CallbackAuthValidator(config["Callback:Mode"], config["Callback:Name"], config["Callback:Key"]);
// The catch-all segment lets any path under /callbacks reach this handler, and the dispatcher
// matches only the last segment, so /callbacks/a/StatusReceived and /callbacks/StatusReceived
// reach the same handler method.
app.MapPost("/callbacks/{**path}", async (HttpRequest request, CallbackDispatcher dispatcher) =>
{
    // Each lookup gives the first value of the named header or query parameter, or null when it is
    // absent.
    if (!validator.IsValid(name => request.Headers[name].FirstOrDefault(), name => request.Query[name].FirstOrDefault()))
    {
        return Results.Text("Wrong callback credentials.", statusCode: 401);
    }

    var body = await new StreamReader(request.Body).ReadToEndAsync();
    var result = await dispatcher.DispatchAsync(request.Path, body);
    // A handled callback has no error, so the reply reads like "Handled /StatusReceived" with
    // status 200; in the tests, unknown paths get 404 and empty or unreadable bodies get 400.
    return Results.Text(result.Error ?? "Handled " + result.Endpoint, statusCode: result.SuggestedStatusCode);
});

app.Run();

/// <summary>Prints each message received, status and lead that reaches it.</summary>
class PrintingHandler : MimevelCallbackHandler
{
    /// <summary>
    /// The null-conditional reads print blanks instead of throwing when the payload or a nested
    /// part is null.
    /// </summary>
    public override Task MessageReceivedAsync(MessageModel message, CancellationToken cancellationToken = default)
        => Print($"Message {message?.ID} from {message?.PhoneNumber}: {message?.Content}");

    public override Task StatusReceivedAsync(WhatsappStatus status, CancellationToken cancellationToken = default)
        => Print($"Status of {status?.MessageID}: {status?.MessageStatus}");

    public override Task LeadReceivedAsync(LeadReceivedCallback lead, CancellationToken cancellationToken = default)
        => Print($"Lead {lead?.Data?.LeadID} from {lead?.PageName}: {lead?.Data?.FullName}");

    private static Task Print(string line)
    {
        Console.WriteLine(line);
        // Printing is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }
}
