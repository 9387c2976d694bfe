using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Callback;

/// <summary>Callback payload shapes for the MimevelCRM status webhooks. Wire contract.</summary>
public class AccountUpdateCallback : CallbackEnvelope<AccountUpdateData> { }

/// <summary>
/// AccountUpdate payload. The provider signals the account's state. IsAdverse is true for the events that signal
/// a compromised account.
/// </summary>
public class AccountUpdateData
{
	/// <summary>The raw provider event, e.g. ACCOUNT_VIOLATION, ACCOUNT_RESTRICTION, DISABLED_UPDATE, ACCOUNT_DELETED.</summary>
	[JsonPropertyName("Event")] public string? Event { get; set; }
	/// <summary>Human-readable description of the change.</summary>
	[JsonPropertyName("Detail")] public string? Detail { get; set; }
	/// <summary>Violation category when Event is ACCOUNT_VIOLATION, e.g. SPAM_OTHER, ADULT_CONTENT.</summary>
	[JsonPropertyName("ViolationType")] public string? ViolationType { get; set; }
	/// <summary>Active messaging restrictions when Event is ACCOUNT_RESTRICTION.</summary>
	[JsonPropertyName("Restrictions")] public List<AccountRestriction>? Restrictions { get; set; }
	/// <summary>Timestamp the restriction is scheduled to lift, when Event is ACCOUNT_RESTRICTION; null for permanent or unscheduled restrictions.</summary>
	[JsonPropertyName("RestrictedUntil")] public DateTime? RestrictedUntil { get; set; }
	/// <summary>Account ban state, e.g. REVIEW_SCHEDULED, SCHEDULED_FOR_DISABLE, DISABLED.</summary>
	[JsonPropertyName("BanState")] public string? BanState { get; set; }
	/// <summary>Timestamp the review/disable is taking place.</summary>
	[JsonPropertyName("BanDate")] public string? BanDate { get; set; }
	/// <summary>Business verification state, e.g. verified, pending, rejected, not verified.</summary>
	[JsonPropertyName("BusinessVerificationStatus")] public string? BusinessVerificationStatus { get; set; }
	/// <summary>The business phone number affected, when Event is ACCOUNT_RESTRICTION, DISABLED_UPDATE, or PHONE_NAME_UPDATE.</summary>
	[JsonPropertyName("PhoneNumber")] public string? PhoneNumber { get; set; }
	/// <summary>The phone number's new messaging tier, e.g. TIER_250, TIER_250K, TIER_UNLIMITED.</summary>
	[JsonPropertyName("Tier")] public string? Tier { get; set; }
	/// <summary>Pricing category the account is on.</summary>
	[JsonPropertyName("PricingCategory")] public string? PricingCategory { get; set; }
	/// <summary>Region the account operates in, e.g. US.</summary>
	[JsonPropertyName("Region")] public string? Region { get; set; }
	/// <summary>Month the account pricing structure changes, YYYY-MM.</summary>
	[JsonPropertyName("EffectiveMonth")] public string? EffectiveMonth { get; set; }
	/// <summary>Timestamp of the event, when known.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
	/// <summary>True when the event is a violation, a restriction, a disable update or a deletion of the account.</summary>
	[JsonIgnore]
	public bool IsAdverse => this.Event == "ACCOUNT_VIOLATION" || this.Event == "ACCOUNT_RESTRICTION" ||
		this.Event == "DISABLED_UPDATE" || this.Event == "ACCOUNT_DELETED";
}

/// <summary>An active messaging restriction.</summary>
public class AccountRestriction
{
	/// <summary>The restriction type.</summary>
	[JsonPropertyName("Type")] public string? Type { get; set; }
	/// <summary>Timestamp the restriction is scheduled to lift, when known.</summary>
	[JsonPropertyName("Expiration")] public string? Expiration { get; set; }
}

/// <summary>Callback payload for template-component bodies/footers refreshed.</summary>
public class TemplateComponentsCallback : CallbackEnvelope<TemplateComponentsData> { }

/// <summary>
/// TemplateComponentsUpdate payload - the components snapshot of a template. Title is set only for media-header
/// (document) messages; Footer only when the template declares one - both are omitted otherwise. Buttons is one
/// entry per button on the external template, in order; omitted when the external template has no buttons.
/// </summary>
public class TemplateComponentsData
{
	/// <summary>Internal template id - the DocuGen template, when the provider maps the external template to one; null otherwise.</summary>
	[JsonPropertyName("TemplateID")] public int? TemplateID { get; set; }
	/// <summary>The provider's external template id.</summary>
	[JsonPropertyName("ProviderTemplateID")] public string? ProviderTemplateID { get; set; }
	/// <summary>The external template's name on WhatsApp.</summary>
	[JsonPropertyName("TemplateName")] public string? TemplateName { get; set; }
	/// <summary>The external template's language.</summary>
	[JsonPropertyName("Language")] public string? Language { get; set; }
	/// <summary>Document title for media-header (document) messages; omitted otherwise.</summary>
	[JsonPropertyName("Title")] public string? Title { get; set; }
	/// <summary>Message body.</summary>
	[JsonPropertyName("Body")] public string? Body { get; set; }
	/// <summary>Message footer; omitted when the template declares none.</summary>
	[JsonPropertyName("Footer")] public string? Footer { get; set; }
	/// <summary>Buttons on the external template, in order; omitted when it has none.</summary>
	[JsonPropertyName("Buttons")] public List<TemplateComponentButton>? Buttons { get; set; }
	/// <summary>Timestamp the event occurred, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
}

/// <summary>One button on a template, in order.</summary>
public class TemplateComponentButton
{
	/// <summary>The button type - ComponentButtonQuickReply, ComponentButtonCopyCode, ComponentButtonURL or ComponentButtonPhoneNumber.</summary>
	[JsonPropertyName("Type")] public string? Type { get; set; }
	/// <summary>The button label.</summary>
	[JsonPropertyName("Text")] public string? Text { get; set; }
	/// <summary>The URL of a URL button; empty for any other type.</summary>
	[JsonPropertyName("Url")] public string? Url { get; set; }
	/// <summary>The phone number of a phone-number button; empty for any other type.</summary>
	[JsonPropertyName("PhoneNumber")] public string? PhoneNumber { get; set; }
}

/// <summary>Callback payload for business messaging capability changes.</summary>
public class BusinessCapabilityCallback : CallbackEnvelope<BusinessCapabilityData> { }

/// <summary>
/// BusinessCapabilityUpdate payload - a business account's messaging capabilities changed (most commonly
/// tier upgrades).
/// </summary>
public class BusinessCapabilityData
{
	/// <summary>The account's daily conversation limit, e.g. TIER_250; TIER_UNLIMITED for unlimited.</summary>
	[JsonPropertyName("MaxDailyConversationsPerBusiness")] public string? MaxDailyConversationsPerBusiness { get; set; }
	/// <summary>The phone number's daily conversation limit.</summary>
	[JsonPropertyName("MaxDailyConversationsPerPhone")] public int? MaxDailyConversationsPerPhone { get; set; }
	/// <summary>Maximum business phone numbers registered under this account's WhatsApp Business Account (WABA).</summary>
	[JsonPropertyName("MaxPhoneNumbersPerWaba")] public int? MaxPhoneNumbersPerWaba { get; set; }
	/// <summary>Timestamp the event occurred, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
}

/// <summary>Callback payload for account / phone-number setting changes.</summary>
public class AccountSettingsCallback : CallbackEnvelope<AccountSettingsData> { }

/// <summary>
/// AccountSettingsUpdate payload - an account or phone-number setting changed at WhatsApp.
/// CallbackPermissionStatus carries the outcome of a call-permission request, when present.
/// </summary>
public class AccountSettingsData
{
	/// <summary>The setting that changed, e.g. CallingStatus, CallIconVisibility (WhatsApp Voice).</summary>
	[JsonPropertyName("Type")] public string? Type { get; set; }
	/// <summary>The affected phone number - empty for the permission variants.</summary>
	[JsonPropertyName("PhoneNumberID")] public string? PhoneNumberID { get; set; }
	/// <summary>The calling status (WhatsApp Voice); omitted when not reported.</summary>
	[JsonPropertyName("CallingStatus")] public string? CallingStatus { get; set; }
	/// <summary>Call-icon visibility (WhatsApp Voice); omitted otherwise.</summary>
	[JsonPropertyName("CallIconVisibility")] public string? CallIconVisibility { get; set; }
	/// <summary>The call-permission outcome, e.g. ACCEPTED, NO_RESPONSE, EXPIRED, DISABLED - present only when reported; omitted otherwise.</summary>
	[JsonPropertyName("CallbackPermissionStatus")] public string? CallbackPermissionStatus { get; set; }
	/// <summary>Timestamp the event occurred, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
}

/// <summary>Callback payload for automatic events such as CTWA (click-to-WhatsApp) tracking signals.</summary>
public class AutomaticEventCallback : CallbackEnvelope<AutomaticEventData> { }

/// <summary>
/// AutomaticEventReceived payload - an automatic system event, e.g. a ctwa_clid event (tracking signal for
/// CTWA conversion attribution).
/// </summary>
public class AutomaticEventData
{
	/// <summary>What occurred, e.g. ctwa_clid.</summary>
	[JsonPropertyName("EventName")] public string? EventName { get; set; }
	/// <summary>The wamid.</summary>
	[JsonPropertyName("MessageID")] public string? MessageID { get; set; }
	/// <summary>The ctwa_clid tracking id when provided. Tracking value only - no user identifier.</summary>
	[JsonPropertyName("CtwaClid")] public string? CtwaClid { get; set; }
	/// <summary>Timestamp the event occurred, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
}

/// <summary>Callback payload for template status changes.</summary>
public class TemplateStatusCallback : CallbackEnvelope<TemplateStatusData> { }

/// <summary>
/// TemplateStatusUpdate payload - the status of a template changed.
/// </summary>
public class TemplateStatusData
{
	/// <summary>The kind of change the provider reports.</summary>
	[JsonPropertyName("Change")] public string? Change { get; set; }
	/// <summary>Internal template id - the DocuGen template, when the provider maps the external template to one; null otherwise.</summary>
	[JsonPropertyName("TemplateID")] public int? TemplateID { get; set; }
	/// <summary>The provider's external template id.</summary>
	[JsonPropertyName("ProviderTemplateID")] public string? ProviderTemplateID { get; set; }
	/// <summary>The external template's name on WhatsApp.</summary>
	[JsonPropertyName("TemplateName")] public string? TemplateName { get; set; }
	/// <summary>The external template's language.</summary>
	[JsonPropertyName("Language")] public string? Language { get; set; }
	/// <summary>The template's status - APPROVED, PENDING, REJECTED, PAUSED or FLAGGED.</summary>
	[JsonPropertyName("Status")] public string? Status { get; set; }
	/// <summary>Rejection reason, e.g. INCORRECT_CATEGORY, ABUSIVE_CONTENT, INVALID_FORMAT, SCRIPT_URL; omitted otherwise.</summary>
	[JsonPropertyName("Reason")] public string? Reason { get; set; }
	/// <summary>Template category - MARKETING, UTILITY or AUTHENTICATION.</summary>
	[JsonPropertyName("Category")] public string? Category { get; set; }
	/// <summary>Reported template quality.</summary>
	[JsonPropertyName("Quality")] public string? Quality { get; set; }
	/// <summary>Timestamp the event occurred, in UTC.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
	/// <summary>True once the template is approved and may be sent.</summary>
	[JsonIgnore]
	public bool IsSendable => string.Equals(this.Status, "APPROVED", StringComparison.OrdinalIgnoreCase);
}

// Flow status callbacks - FlowStatusUpdate. A Flow cannot be sent until its Status is PUBLISHED - a DRAFT flow
// is editable and testable only, so wait for this callback rather than sending.
/// <summary>Callback payload for the FlowStatusUpdate webhook.</summary>
public class FlowStatusCallback : CallbackEnvelope<FlowStatusData> { }

/// <summary>
/// Flow status callback payload. ProviderFlowID is the provider's flow id.
/// </summary>
public class FlowStatusData
{
	/// <summary>The DocuGen flow id.</summary>
	[JsonPropertyName("FlowID")] public int FlowID { get; set; }
	/// <summary>The provider's flow id.</summary>
	[JsonPropertyName("ProviderFlowID")] public string? ProviderFlowID { get; set; }
	/// <summary>The name of the Flow.</summary>
	[JsonPropertyName("FlowName")] public string? FlowName { get; set; }
	/// <summary>DRAFT, PUBLISHED or DEPRECATED.</summary>
	[JsonPropertyName("Status")] public string? Status { get; set; }
	/// <summary>Previous flow status.</summary>
	[JsonPropertyName("PreviousStatus")] public string? PreviousStatus { get; set; }
	/// <summary>Additional event detail, e.g. the issue(s) in a client error callback payload.</summary>
	[JsonPropertyName("Message")] public string? Message { get; set; }
	/// <summary>Timestamp the event occurred.</summary>
	[JsonPropertyName("Date")] public DateTime Date { get; set; }
	/// <summary>True once the flow is sendable - published; a draft flow is editable and testable only.</summary>
	[JsonIgnore]
	public bool IsSendable => string.Equals(this.Status, "PUBLISHED", StringComparison.OrdinalIgnoreCase);
}
