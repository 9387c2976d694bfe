using System;

namespace Mimevel.CRM.SDK.Callback;

// How callbacks are delivered and retried - the receiving side of the delivery retry policy.

/// <summary>
/// Which local URL each callback is delivered to - the forwarder-side path contract a hand-rolled
/// client would otherwise invent its own guesses at, and get wrong.
/// </summary>
public static class CallbackEndpoints
{
	/// <summary>
	/// These paths are the contract with the forwarder; changing a value breaks delivery to
	/// existing receivers.
	/// </summary>
	public const string MessageReceived = "/WhatsappReceived";
	public const string MessageSent = "/WhatsappSent";
	public const string StatusReceived = "/StatusReceived";
	public const string AutomationStep = "/AutomationStep";
	public const string AutomationComplete = "/AutomationComplete";
	public const string UserPreferenceReceived = "/UserPreferenceReceived";
	public const string AccountUpdate = "/AccountUpdate";
	public const string TemplateComponentsUpdate = "/TemplateComponentsUpdate";
	public const string BusinessCapabilityUpdate = "/BusinessCapabilityUpdate";
	public const string AccountSettingsUpdate = "/AccountSettingsUpdate";
	public const string AutomaticEventReceived = "/AutomaticEventReceived";
	public const string TemplateStatusUpdate = "/TemplateStatusUpdate";
	public const string FlowStatusUpdate = "/FlowStatusUpdate";
	public const string LeadReceived = "/LeadReceived";

	/// <summary>Every path, so a client can ask whether one belongs to the API at all.</summary>
	public static readonly string[] All = new[]
	{
		MessageReceived, MessageSent, StatusReceived, AutomationStep, AutomationComplete,
		UserPreferenceReceived, AccountUpdate, TemplateComponentsUpdate, BusinessCapabilityUpdate,
		AccountSettingsUpdate, AutomaticEventReceived, TemplateStatusUpdate, FlowStatusUpdate, LeadReceived,
	};
}

/// <summary>
/// The fixed request a callback is delivered as, its retry schedule, and the delivery results that are terminal.
/// </summary>
public static class CallbackDelivery
{
	/// <summary>Always POST.</summary>
	public const string Method = "POST";

	/// <summary>Always JSON.</summary>
	public const string ContentType = "application/json; charset=utf-8";

	/// <summary>The number of delivery attempts before delivery stops.</summary>
	public const int MaxAttempts = 9;

	/// <summary>How long a delivery waits for the receiving side to respond, in seconds.</summary>
	public const int DefaultResponseTimeoutSeconds = 60;

	/// <summary>How long failed deliveries keep being retried.</summary>
	public static readonly TimeSpan RetryWindow = TimeSpan.FromMinutes(28);

	/// <summary>
	/// Response codes that end delivery immediately.
	/// </summary>
	public static readonly int[] TerminalStatusCodes = new[] { 404, 405 };

	/// <summary>
	/// The wait before the given attempt: none for the first two, then one minute more for each later attempt.
	/// </summary>
	public static TimeSpan DelayBeforeAttempt(int attempt)
	{
		// Attempts 1 and 2 go out back to back, and so do attempts below 1.
		if (attempt <= 2)
		{
			return TimeSpan.Zero;
		}

		// Only attempts 3 to 9 reach this check, so asking for the delay before attempt 10 is an
		// error.
		if (attempt > MaxAttempts)
		{
			throw new ArgumentOutOfRangeException(nameof(attempt),
				"There is no attempt " + attempt + " - delivery stops after " + MaxAttempts + ".");
		}

		// Attempt 3 waits 1 minute and attempt 9 waits 7, so attempts 3 to 9 wait 28 minutes in
		// all, which matches RetryWindow.
		return TimeSpan.FromMinutes(attempt - 2);
	}

	/// <summary>True for any 2xx response - the callback was acknowledged.</summary>
	public static bool IsDelivered(int statusCode) => statusCode >= 200 && statusCode <= 299;

	/// <summary>
	/// True for a 404 or a 405 - the two results the receiving side sends when no retry can recover the callback.
	/// A 404 means the payload's ID no longer resolves (a chat deleted before its callback finished delivering);
	/// a 405 means the request reached the receiving side but its flow was rejected as a live transaction.
	/// </summary>
	public static bool IsTerminal(int statusCode) => statusCode == 404 || statusCode == 405;
}
