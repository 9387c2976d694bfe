using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Callback;

/// <summary>
/// Callback payload shapes for the Continu automation webhooks. Wire contract:
/// System.Text.Json binds the producer's PascalCase keys onto these properties.
/// </summary>
public class AutomationStepCallback
{
	/// <summary>The id of the running automation - the key for correlating with the automation's history.</summary>
	[JsonPropertyName("AutomationID")] public Guid AutomationID { get; set; }
	/// <summary>The flow's id.</summary>
	[JsonPropertyName("FlowID")] public int? FlowID { get; set; }
	/// <summary>Id of the step that ran.</summary>
	[JsonPropertyName("FromStepID")] public int FromStepID { get; set; }
	/// <summary>Name of the step that ran.</summary>
	[JsonPropertyName("FromStep")] public string? FromStep { get; set; }
	/// <summary>Id of the step now active.</summary>
	[JsonPropertyName("StepID")] public int StepID { get; set; }
	/// <summary>Name of the step now active.</summary>
	[JsonPropertyName("Step")] public string? Step { get; set; }
	/// <summary>Type of step - Audit, Reply, Document or Status.</summary>
	[JsonPropertyName("StepType")] public string? StepType { get; set; }
	/// <summary>
	/// The selected quick reply, as formatted JSON. Absent when the step advanced automatically.
	/// Use <see cref="ReplyAsInteractive"/> to read the selection through the interactive model.
	/// </summary>
	[JsonPropertyName("Reply")] public string? Reply { get; set; }
	/// <summary>Phone number of the user engaging with the Continu.</summary>
	[JsonPropertyName("PhoneNumber")] public string? PhoneNumber { get; set; }
	/// <summary>The WABA user identifier (wa_id) of the whatsapp user.</summary>
	[JsonPropertyName("ContactUserID")] public string? ContactUserID { get; set; }
	/// <summary>Phone number of the business engaging with the user.</summary>
	[JsonPropertyName("BusinessNumber")] public string? BusinessNumber { get; set; }
	/// <summary>When Continu observed the event, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
	/// <summary>True when the step advanced without a quick reply being selected.</summary>
	[JsonIgnore]
	public bool AdvancedAutomatically => string.IsNullOrEmpty(this.Reply);

	/// <summary>
	/// <see cref="Reply"/> parsed through the interactive model, or null when no quick reply was selected.
	/// </summary>
	public InteractiveReply? ReplyAsInteractive() => CallbackPayload.ParseInteractiveReply(this.Reply);
}

/// <summary>AutomationComplete payload - delivered once when an automation reaches a terminal state.</summary>
public class AutomationCompleteCallback
{
	/// <summary>The id of the finished automation.</summary>
	[JsonPropertyName("AutomationID")] public Guid AutomationID { get; set; }
	/// <summary>The terminal status - Done, Failed, or Expired.</summary>
	[JsonPropertyName("Status")] public string? Status { get; set; }
	/// <summary>The error text - present only when the automation failed.</summary>
	[JsonPropertyName("Error")] public string? Error { get; set; }
	/// <summary>
	/// The serialized replies, present only when Status is Done - a JSON array, one element per collected reply,
	/// in the order they were defined. Use <see cref="Replies"/> to read it as a list - empty when the terminal
	/// status carries none.
	/// </summary>
	[JsonPropertyName("Body")] public string? Body { get; set; }
	/// <summary>True when the automation completed.</summary>
	[JsonIgnore] public bool IsComplete => string.Equals(this.Status, "Done", StringComparison.OrdinalIgnoreCase);
	/// <summary>True when the automation failed.</summary>
	[JsonIgnore] public bool IsFailed => string.Equals(this.Status, "Failed", StringComparison.OrdinalIgnoreCase);
	/// <summary>True when the automation ran out of time.</summary>
	[JsonIgnore] public bool IsExpired => string.Equals(this.Status, "Expired", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// <see cref="Body"/> parsed as the array of replies, in the order they were defined - empty when the terminal
	/// status carries none or the body is not a JSON array of strings.
	/// </summary>
	public IReadOnlyList<string> Replies()
	{
		// Whitespace counts as no body, so there is nothing to parse.
		if (string.IsNullOrWhiteSpace(this.Body))
		{
			return Array.Empty<string>();
		}

		try
		{
			// The JSON literal null deserialises to null, which is turned into an empty list so
			// the result is never null.
			return JsonSerializer.Deserialize<List<string>>(this.Body) ?? (IReadOnlyList<string>)Array.Empty<string>();
		}
		catch (JsonException)
		{
			// Not every terminal body is a JSON array - callers fall back to reading Body raw.
			return Array.Empty<string>();
		}
	}
}
