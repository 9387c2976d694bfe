// A stand-in for the Mimevel CRM API server, which can't be had here. It answers only the routes
// that the SDK's clients call, under api/v4.0/CRMApi/, computing every answer from the request and
// from the account state read from the data file at start; everything is kept in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Mimevel.CRM.SDK.Callback;
using Mimevel.CRM.SDK.Models;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
var config = builder.Configuration;
var app = builder.Build();

var tokenMinutes = config.GetValue("TokenMinutes", 1440);
var authenticatePerMinute = config.GetValue("AuthenticatePerMinute", 5);
var dataPath = Path.Combine(builder.Environment.ContentRootPath, config["Data"] ?? "data.json");
var state = JsonSerializer.Deserialize<AccountState>(File.ReadAllText(dataPath),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

var authenticateCalls = new Queue<DateTime>();
var tokens = new ConcurrentDictionary<string, DateTime>();
var messages = new ConcurrentDictionary<Guid, MessageStatusResult>();
var cursors = new ConcurrentDictionary<string, int>();
var phoneNumber = new Regex(@"^[1-9]\d{6,14}$");
var emailAddress = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

// Every route but Authenticate needs a bearer token that this server issued and that has not expired.
app.Use(async (context, next) =>
{
    var authorization = context.Request.Headers.Authorization.ToString();
    if (!(context.Request.Path.Value ?? "").EndsWith("/Authenticate", StringComparison.OrdinalIgnoreCase) &&
        !(authorization.StartsWith("Bearer ") && tokens.TryGetValue(authorization[7..], out var expires) &&
          expires > DateTime.UtcNow))
    {
        context.Response.StatusCode = 401;
        await context.Response.WriteAsync("The bearer token is missing, unknown or expired.");
        return;
    }

    await next();
});

var api = app.MapGroup("api/v4.0/CRMApi");
foreach (var product in new[] { "Whatsapp", "Messaging" })
{
    api.MapPost(product + "/Authenticate", Authenticate);
    api.MapGet(product + "/Test", () => $"Authorized: this token may send through the {product} API.");
    api.MapGet(product + "/GetTemplates", () => state.Templates.Select(Describe));
    api.MapGet(product + "/GetTemplateParameters", (string? templatename) =>
        FindTemplate(templatename) is { } template ? Results.Ok(Parameters(template)) : Results.NotFound());
}

foreach (var endpoint in new[] { "SendMessage", "SendMediaMessage", "SendButtonMessage", "SendListMessage",
             "SendFlowMessage", "SendDocuGenMessage", "SendAuthenticationMessage", "SendCarouselMessage", "SendUrlMessage" })
{
    api.MapPost("Whatsapp/" + endpoint, (SendBody body) => Send(body, false, null));
}

api.MapPost("Whatsapp/SendTemplateMessage", (SendBody body) =>
    Send(body, false, body.Template?.BodyParamaters ?? new List<TemplateParamater>()));
api.MapPost("Messaging/SendTemplateMessage", (SendBody body) =>
    Send(body, true, body.Template?.Parameters ?? new List<TemplateParamater>()));

api.MapGet("Messaging/MessageStatus", (string? messageId) =>
    Guid.TryParse(messageId, out var id) && messages.TryGetValue(id, out var message)
        ? message
        : new MessageStatusResult { Error = new ApiError { ErrorCode = 404, ErrorMessage = $"No message has the id '{messageId}'." } });

api.MapPost("Whatsapp/UpdateProfile", (WhatsAppProfile update) =>
{
    lock (state)
    {
        foreach (var property in typeof(WhatsAppProfile).GetProperties())
        {
            if (property.GetValue(update) is { } value)
            {
                property.SetValue(state.Profile, value);
            }
        }
    }

    return new BaseApiResult { Success = true };
});
api.MapPost("Whatsapp/GetBusinessProfile", () => state.Profile);

api.MapPost("Whatsapp/StartAutomation", (StartAutomationModel model) =>
{
    if (FindAutomation(model.AutomationID) is not { } automation)
    {
        return Refuse(404, $"No automation has the id '{model.AutomationID}'.");
    }

    if (string.IsNullOrEmpty(model.To))
    {
        return Refuse(400, "An automation needs a recipient in to.");
    }

    var missing = automation.Parameters.FirstOrDefault(name => model.Parameters?.ContainsKey(name) != true);
    return missing != null ? Refuse(422, $"The automation's parameter '{missing}' is missing.") : Accept(model.To, null);
});
api.MapGet("Whatsapp/DefineAutomation", (string? automationid) =>
    FindAutomation(automationid) is { } automation
        ? Results.Ok(new DefineAutomationModel { parameters = automation.Parameters, Name = automation.Name, CreatedDate = automation.CreatedDate })
        : Results.NotFound());

api.MapGet("Leads/GetLeads", (string? from, string? to, string? pageId, string? formId, string? cursor, int? limit) =>
{
    if (!TryReadMoment(from, out var start) || !TryReadMoment(to, out var end))
    {
        return Results.BadRequest("from and to must be ISO-8601 moments with an offset.");
    }

    var offset = 0;
    if (!string.IsNullOrEmpty(cursor) && !cursors.TryGetValue(cursor, out offset) || limit < 1)
    {
        return Results.BadRequest("The cursor is not one this server issued, or the limit is below 1.");
    }

    var matching = state.Leads
        .Where(lead => lead.DateReceived >= start && lead.DateReceived <= end &&
                       (string.IsNullOrEmpty(pageId) || lead.PageID == pageId) &&
                       (string.IsNullOrEmpty(formId) || lead.FormID == formId))
        .OrderBy(lead => lead.DateReceived)
        .ToList();
    var page = matching.Skip(offset).Take(limit ?? 50).ToList();
    var next = "";
    if (offset + page.Count < matching.Count)
    {
        next = Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
        cursors[next] = offset + page.Count;
    }

    return Results.Ok(new LeadListResult { Success = true, Leads = page, NextCursor = next });
});

app.Run();

IResult Authenticate(AuthenticationModel model)
{
    var now = DateTime.UtcNow;
    lock (authenticateCalls)
    {
        authenticateCalls.Enqueue(now);
        while (authenticateCalls.Peek() <= now.AddMinutes(-1))
        {
            authenticateCalls.Dequeue();
        }

        if (authenticateCalls.Count > authenticatePerMinute)
        {
            return Results.Text($"Authenticate is limited to {authenticatePerMinute} calls a minute.", statusCode: 429);
        }
    }

    if (string.IsNullOrEmpty(model.ApiKey) || model.ApiKey != config["ApiKey"] || model.ApiSecret != config["ApiSecret"])
    {
        return Results.Text("The API key or secret is not valid.", statusCode: 401);
    }

    var token = new Token { TokenData = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), Expires = now.AddMinutes(tokenMinutes) };
    tokens[token.TokenData] = token.Expires;
    return Results.Ok(token);
}

// A send is refused with success false when its recipient is not valid, or when a template send names
// no approved template or leaves a placeholder of the template's body without a value.
ApiResult Send(SendBody body, bool allowEmail, List<TemplateParamater>? templateParameters)
{
    if (body.To == null || !phoneNumber.IsMatch(body.To) && !(allowEmail && emailAddress.IsMatch(body.To)))
    {
        return Refuse(400, $"'{body.To}' is not a phone number with its country code" + (allowEmail ? " or an e-mail address." : "."));
    }

    if (templateParameters != null)
    {
        var template = FindTemplate(body.Template?.Name);
        if (template == null)
        {
            return Refuse(404, $"No template is named '{body.Template?.Name}'.");
        }

        if (template.Status != TemplateStatuses.Approved)
        {
            return Refuse(409, $"The template '{template.Name}' is {template.Status}, not APPROVED.");
        }

        var missing = Placeholders(template.Body).FirstOrDefault(name => !templateParameters.Any(parameter =>
            string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(parameter.Value)));
        if (missing != null)
        {
            return Refuse(422, $"The template's body parameter '{missing}' has no value.");
        }
    }

    return Accept(body.To, body.ScheduleDate ?? body.ScheduledDate);
}

// Stores an accepted message: queued while its schedule date lies ahead, else sent now.
ApiResult Accept(string to, DateTime? scheduleDate)
{
    var now = DateTime.UtcNow;
    var scheduled = scheduleDate?.ToUniversalTime() > now;
    var message = new MessageStatusResult
    {
        Success = true,
        MessageID = Guid.NewGuid(),
        ToID = to,
        MessageStatus = scheduled ? MessageStatuses.Queued : MessageStatuses.Sent,
        Scheduled = scheduled,
        ScheduleDate = scheduled ? scheduleDate : null,
        SentDate = scheduled ? null : now
    };
    messages[message.MessageID] = message;
    return new ApiResult { Success = true, ToID = to, MessageID = message.MessageID, MessageStatus = message.MessageStatus };
}

ApiResult Refuse(long code, string message) =>
    new() { Success = false, Error = new ApiError { ErrorCode = code, ErrorMessage = message } };

StubTemplate? FindTemplate(string? name) =>
    state.Templates.FirstOrDefault(template => string.Equals(template.Name, name, StringComparison.OrdinalIgnoreCase));

StubAutomation? FindAutomation(string? id) =>
    state.Automations.FirstOrDefault(automation => string.Equals(automation.AutomationID, id, StringComparison.OrdinalIgnoreCase));

TemplateModel Describe(StubTemplate template) => new()
{
    Name = template.Name,
    Category = template.Category,
    Status = template.Status,
    Sendable = template.Status == TemplateStatuses.Approved,
    Parameters = Parameters(template)
};

WhatsappDBParameters Parameters(StubTemplate template) => new()
{
    Header = Placeholders(template.Header),
    Body = Placeholders(template.Body),
    Footer = Placeholders(template.Footer),
    Button = (template.Buttons ?? []).SelectMany(Placeholders).Distinct().ToArray()
};

static string[] Placeholders(string? text) => text == null
    ? []
    : Regex.Matches(text, @"\{(\w+)\}").Select(match => match.Groups[1].Value).Distinct().ToArray();

static bool TryReadMoment(string? text, out DateTimeOffset moment)
{
    moment = default;
    return text != null && Regex.IsMatch(text, @"(Z|[+-]\d{2}:?\d{2})$") &&
           DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out moment);
}

record AccountState(List<StubTemplate> Templates, List<StubAutomation> Automations, List<Lead> Leads, WhatsAppProfile Profile);

record StubTemplate(string Name, string? Category, string? Status, string? Header, string? Body, string? Footer, string[]? Buttons);

record StubAutomation(string AutomationID, string Name, string[] Parameters, DateTime CreatedDate);

record SendBody(string? To, DateTime? ScheduleDate, DateTime? ScheduledDate, SendTemplate? Template);

record SendTemplate(string? Name, List<TemplateParamater>? BodyParamaters, List<TemplateParamater>? Parameters);
