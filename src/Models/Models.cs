using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Models
{
	/// <summary>Result of sending a message</summary>
	public class MessageStatusResult : BaseApiResult
	{
		/// <summary>
		/// The ID of the message
		/// </summary>
		public Guid MessageID { get; set; }
		/// <summary>
		/// The phone number that the message was sent to
		/// </summary>
		public string? ToID { get; set; }
		/// <summary>
		/// The status of the message
		/// </summary>
		public string? MessageStatus { get; set; }
		/// <summary>
		/// Whether the message was scheduled to be sent.
		/// </summary>
		public bool Scheduled { get; set; }
		/// <summary>
		/// The date that a message was scheduled to be sent. 
		/// </summary>
		public DateTime? ScheduleDate { get; set; }
		/// <summary>
		/// Null until the message reaches the matching stage; the result model itself never fills
		/// these in.
		/// </summary>
		public DateTime? SentDate { get; set; }
		public DateTime? DeliveredDate { get; set; }
		public DateTime? ReadDate { get; set; }
		public DateTime? FailedDate { get; set; }
	}
	/// <summary>
	/// Authentication API Key and Secret for the MimevelCRM api
	/// </summary>
	public class AuthenticationModel
	{
		/// <summary>
		/// The api key
		/// </summary>
		public string? ApiKey { get; set; }
		/// <summary>
		/// The api secret
		/// </summary>
		public string? ApiSecret { get; set; }
	}
	/// <summary>
	/// A bearer token paired with its expiry, so a caller can tell when to fetch a new one.
	/// </summary>
	public class Token
	{
		public string? TokenData { get; set; }
		public DateTime Expires { get; set; }
	}
	/// <summary>
	/// Common success flag and error for every API result; Error is expected to be null when
	/// Success is true.
	/// </summary>
	public class BaseApiResult
	{
		public bool Success { get; set; }
		public ApiError? Error { get; set; }
	}
	/// <summary>
	/// Sends a generated document, so it carries document values as well as message text.
	/// </summary>
	public class SendGenDocMessage : Base
	{
		/// <summary>
		/// Media to include with the message
		/// </summary>
		public WhatsAppMedia? Media { get; set; }
		/// <summary>
		/// Optional footer text
		/// </summary>
		public string? Footer { get; set; }
		/// <summary>
		/// Phone number of the recipient
		/// </summary>
		public string To { get; set; } = null!;
		/// <summary>
		/// Message to send
		/// </summary>
		public string Message { get; set; } = null!;
		/// <summary>
		/// If the message is being scheduled then pass in the scheduled date
		/// </summary>
		public DateTime ScheduledDate { get; set; }
		/// <summary>
		/// Name of the generated document
		/// </summary>
		public string DocumentName { get; set; } = null!;
		/// <summary>
		/// Positional values for the document's fields.
		/// </summary>
		[Obsolete("Positional - use Values, keyed by DocuGen field name.")]
		public string[]? Parameters { get; set; }
		/// <summary>
		/// DocuGen field name -&gt; value for the fields the document declares.
		/// </summary>
		public Dictionary<string, string>? Values { get; set; }
		/// <summary>
		/// Label for the button used to request the document
		/// </summary>
		public string? Button { get; set; }
		/// <summary>
		/// Optional caller-defined value persisted as the message's structured reference.
		/// Use for cross-system correlation (external ids, allocation ids, policy numbers, etc.)
		/// so callers do not have to maintain a parallel mapping table.
		/// </summary>
		public object? Reference { get; set; }
	}
	/// <summary>
	/// The response to a send. MessageID is nullable here, unlike MessageStatusResult, so a failed
	/// send can come back without an ID.
	/// </summary>
	public class ApiResult : BaseApiResult
	{
		public string? ToID { get; set; }
		public Guid? MessageID { get; set; }
		public string? MessageStatus { get; set; }
	}
	/// <summary>
	/// ErrorCode is a long, so it can hold codes that do not fit in an int.
	/// </summary>
	public class ApiError
	{
		public long ErrorCode { get; set; }
		public string? ErrorMessage { get; set; }
	}
	/// <summary>
	/// The root of every request that records who sent it; SentBy is the audit field.
	/// </summary>
	public class Base
	{
		/// <summary>
		/// Descibes which application is sending this request.
		/// This can be anything that you would like like it to be. Can also be a combination of ApplicationName, SentByUser etc but the system requires at least 1 to be provided for auditing purposes
		/// </summary>
		public string? SentBy { get; set; }
	}
	/// <summary>
	/// A file sent inline as base64 text rather than raw bytes, so it travels as a JSON string.
	/// </summary>
	public class DocumentData
	{
		/// <summary>
		/// Base 64 string of the document
		/// </summary>
		public string? Data { get; set; }
		/// <summary>
		/// Mimetype of the file. For txt files of fropdown values use "text/plain". This must be the exact mime type otherwise the attachment will fail
		/// </summary>
		public string? MimeType { get; set; }
		/// <summary>
		/// This is the file name that will be used when generating and attaching the document. It include the extenstion (.txt, .pdf, .jpg etc)
		/// </summary>
		public string? Name { get; set; }
	}
	/// <summary>
	/// Each array lists the parameter names a template section expects, so a caller can count them
	/// before sending.
	/// </summary>
	public class WhatsappDBParameters
	{
		/// <summary>
		/// The header parameters in the template formated as {parameter1}{parameter2}
		/// </summary>
		public string[]? Header { get; set; }
		/// <summary>
		/// The body parameters in the template formated as {parameter1}{parameter2}
		/// </summary>
		public string[]? Body { get; set; }
		/// <summary>
		/// The footer parameters in the template formated as {parameter1}{parameter2}
		/// </summary>
		public string[]? Footer { get; set; }
		/// <summary>
		/// The Button parameters in the template formated as {parameter1}{parameter2}
		/// </summary>
		public string[]? Button { get; set; }
	}
	/// <summary>
	/// A template as the API reports it; check Sendable before using Name in a TemplateMessage.
	/// </summary>
	public class TemplateModel
	{
		/// <summary>
		/// Template name
		/// </summary>
		public string? Name { get; set; }
		/// <summary>
		/// Teplate category
		/// </summary>
		public string? Category { get; set; }
		/// <summary>
		/// Status of template, either pending, approved or rejected
		/// </summary>
		public string? Status { get; set; }
		/// <summary>
		/// Lifecycle state of the template
		/// </summary>
		public string? LifecycleState { get; set; }
		/// <summary>
		/// Is the template approved and ready to be sent
		/// </summary>
		public bool Sendable { get; set; }
		/// <summary>
		/// Provides the number of parameters that are required for when sending a message
		/// </summary>
		public WhatsappDBParameters? Parameters { get; set; }
	}
	/// <summary>
	/// A message header that wraps one inline document.
	/// </summary>
	public class Header
	{
		public DocumentData? Document { get; set; }
	}
	/// <summary>
	/// Every WhatsApp send derives from this. To is non-nullable but starts as null!, so callers
	/// must set it.
	/// </summary>
	public class BaseWhatsAppMessage : Base
	{
		/// <summary>
		/// Valid phonenumber with the country code excluding the leading +
		/// </summary>
		public string To { get; set; } = null!;

		/// <summary>
		/// Optional caller-defined value persisted as the message's structured reference.
		/// </summary>
		public object? Reference { get; set; }
	}
	/// <summary>
	/// Media goes either as FileData bytes or as a FileUrl; System.Text.Json writes a byte array as
	/// a base64 string.
	/// </summary>
	public class WhatsAppMedia
	{
		public byte[]? FileData { get; set; }
		public string? FileUrl { get; set; }
		public string? FileName { get; set; }
		public string? MimeType { get; set; }
		/// <summary>
		/// Optional base64-encoded JPEG thumbnail (no data-URL prefix).
		/// Only supported for <c>video/mp4</c> media.
		/// </summary>
		public string? Thumbnail { get; set; }
	}
	/// <summary>
	/// ID comes back in the reply callback, so keep it stable; Text is only the label the user
	/// sees.
	/// </summary>
	public class InteractiveButton
	{
		public string? ID { get; set; }
		public string? Text { get; set; }
	}
	/// <summary>
	/// Holds up to three quick-reply buttons, which is why there are three fixed slots rather than
	/// a list.
	/// </summary>
	public class InteractiveButtons
	{
		public string? Footer { get; set; }
		public InteractiveButton? Button1 { get; set; }
		public InteractiveButton? Button2 { get; set; }
		public InteractiveButton? Button3 { get; set; }
	}
	/// <summary>
	/// A single link button: Url is opened and Button is its label.
	/// </summary>
	public class InteractiveClickToAction
	{
		public string? Url { get; set; }
		public string? Button { get; set; }
	}
	/// <summary>
	/// Unlike BaseWhatsAppMessage, To is nullable here, so nothing in this model forces a
	/// recipient.
	/// </summary>
	public class SendUrlMessage : Base
	{
		public WhatsAppMedia? Media { get; set; }
		/// <summary>
		/// Footer text displayed below the message body
		/// </summary>
		public string? Footer { get; set; }
		public InteractiveClickToAction? Url { get; set; }
		public string? To { get; set; }
		public string? Message { get; set; }
		/// <summary>
		/// Not nullable, so an unset value serialises as DateTime.MinValue rather than being left
		/// out.
		/// </summary>
		public DateTime ScheduledDate { get; set; }
		/// <summary>
		/// Optional caller-defined value persisted as the message's structured reference.
		/// </summary>
		public object? Reference { get; set; }
	}
	/// <summary>
	/// The parameters property keeps its lowercase name, so the default JSON key is "parameters".
	/// </summary>
	public class DefineAutomationModel
	{
		public DefineAutomationModel() { }
		/// <summary>
		/// Elements may themselves be null, as well as the array.
		/// </summary>
		public string?[]? parameters { get; set; }
		public string? Name { get; set; }
		public DateTime CreatedDate { get; set; }
	}
	/// <summary>
	/// Parameters are keyed by name, so a duplicate key cannot occur.
	/// </summary>
	public class StartAutomationModel
	{
		public string? AutomationID { get; set; }
		public string To { get; set; } = null!;
		/// <summary>
		/// A Dictionary cannot hold a null key, so every parameter needs a name.
		/// </summary>
		public Dictionary<string, string>? Parameters { get; set; }
	}
	/// <summary>
	/// Kept as a wrapper so the JSON nests the card list under a Cards key.
	/// </summary>
	public class InteractiveCarousel
	{
		public List<InteractiveCarouselCard>? Cards { get; set; }
	}
	/// <summary>
	/// Carousel send. Cards is an InteractiveCarousel wrapper, not a plain list.
	/// </summary>
	public class SendCarouselMessage : Base
	{
		public InteractiveCarousel? Cards { get; set; }
		public string? To { get; set; }
		public string Message { get; set; } = null!;
		/// <summary>
		/// An int with no default, so it is sent as 0 when not set.
		/// </summary>
		public int InstanceID { get; set; }
	}
	/// <summary>
	/// Which of Media or Body applies depends on the Type value.
	/// </summary>
	public class InteractiveCarouselCard
	{
		/// <summary>
		/// type of card; image(via url or b64), video(via url or b64), buttons(4 buttons max with a media header)
		/// </summary>
		public string? Type { get; set; }
		/// <summary>
		/// filename, mimetype, base64 and and url of media when a card's type is set image or video
		/// </summary>
		public WhatsAppMedia? Media { get; set; }
		/// <summary>
		/// Only available when the card's type is set to buttons
		/// </summary>
		public string? Body { get; set; }
		/// <summary>
		/// Card action.
		/// </summary>
		public InteractiveCarouselCardAction? Action { get; set; }
	}
	/// <summary>
	/// Up to three quick replies plus an optional URL button.
	/// </summary>
	public class InteractiveCarouselCardAction
	{
		/// <summary>
		/// Optional to include a call to actiion button due to only 3 buttons allowed with the media header
		/// </summary>
		public InteractiveClickToAction? Url { get; set; }
		/// <summary>
		/// Quick reply button 1
		/// </summary>
		public InteractiveButton? Button1 { get; set; }
		/// <summary>
		/// Quick reply button 2 
		/// </summary>
		public InteractiveButton? Button2 { get; set; }
		/// <summary>
		/// Quick reply button 3
		/// </summary>
		public InteractiveButton? Button3 { get; set; }
	}
	/// <summary>
	/// Prefer TemplateMessage.FlowData for template-based flows.
	/// </summary>
	public class InteractiveFlow
	{
		/// <summary>
		/// Footer text displayed below the message content. No rich formatting.
		/// </summary>
		public string? Footer { get; set; }
		/// <summary>
		/// Flow ID of the Flow you want to send as the Mimevel ID and not the flow ID constant defined by meta
		/// </summary>
		public string? FlowID { get; set; }
		/// <summary>
		/// Call-to-action button label displayed on the message. Max 20 characters. No emojis, markdown, newlines, or tabs.
		/// </summary>
		public string? Button { get; set; }
		/// <summary>
		/// ID of the screen where the Flow opens. Defined in the Flow's Flow JSON.
		/// </summary>
		public string? Screen { get; set; }
		/// <summary>
		/// Token of the Flow message
		/// </summary>
		public string? FlowToken { get; set; }
		/// <summary>
		/// Flow name
		/// </summary>
		public string? FlowName { get; set; }
		/// <summary>
		/// No fixed value set here; it is passed through as a plain string.
		/// </summary>
		public string? FlowAction { get; set; }
		/// <summary>
		/// The values are object, so any JSON-serialisable value can go in.
		/// </summary>
		public Dictionary<string, object>? Parameters { get; set; }
	}
	/// <summary>
	/// Options groups items into sections; a section title becomes required once there is more than
	/// one section.
	/// </summary>
	public class InteractiveList
	{
		/// <summary>
		/// Call-to-action button label displayed on the message. Max 20 characters. No emojis, markdown, newlines, or tabs.
		/// </summary>
		public string? Button { get; set; }
		/// <summary>
		/// Footer text displayed below the message content. No rich formatting.
		/// </summary>
		public string? Footer { get; set; }
		/// <summary>
		/// Named Options, but it holds sections, and each section holds its own options.
		/// </summary>
		public InteractiveListSection[]? Options { get; set; }
	}
	/// <summary>
	/// One titled group of list options.
	/// </summary>
	public class InteractiveListSection
	{
		/// <summary>
		/// Section title. Required if the list Option's element contains more than one section; otherwise, optional. 
		/// </summary>
		public string? Title { get; set; }
		/// <summary>
		/// Each option's ID comes back when the user picks it, so it has to be unique.
		/// </summary>
		public InteractiveListOption[]? Options { get; set; }
	}
	/// <summary>
	/// Inherits ID and Text from InteractiveButton and adds a description line.
	/// </summary>
	public class InteractiveListOption : InteractiveButton
	{
		/// <summary>
		/// Option description. Optional. Max 72 characters.
		/// </summary>
		public string? Description { get; set; }
	}

	/// <summary>
	/// A free-text message to a single recipient.
	/// </summary>
	public class WhatsAppMessage : BaseWhatsAppMessage
	{
		/// <summary>
		/// The message to be sent to the whatsapp account
		/// </summary>
		public string? Message { get; set; }
	}

	/// <summary>
	/// Adds one media attachment to a text message.
	/// </summary>
	public class WhatsappMediaMessage : WhatsAppMessage
	{
		/// <summary>
		/// Media that you can attach to a whatsapp message
		/// </summary>
		public WhatsAppMedia? Media { get; set; }
	}

	/// <summary>
	/// Buttons can be combined with a media header.
	/// </summary>
	public class WhatsappButtonMessage : WhatsAppMessage
	{
		/// <summary>
		/// Media that you can attach to a whatsapp message
		/// </summary>
		public WhatsAppMedia? Media { get; set; }
		/// <summary>
		/// Interactive Quick Reply Buttons. Buttons can also contain emojis.
		/// </summary>
		public InteractiveButtons? Buttons { get; set; }
	}

	/// <summary>
	/// Sends a single-choice list.
	/// </summary>
	public class WhatsappListMessage : WhatsAppMessage
	{
		/// <summary>
		/// An interactive List allows users to choose a single option from up to 10 action items forming a list. Lists are utilized when you need to present many options
		/// </summary>
		public InteractiveList? List { get; set; }
	}
	/// <summary>
	/// Sends an interactive flow directly, rather than as a template.
	/// </summary>
	public class WhatsappFlowMessage : WhatsAppMessage
	{
		/// <summary>
		/// WhatsApp Flow
		/// </summary>
		public InteractiveFlow? Flow { get; set; }
	}

	/// <summary>
	/// An authentication template. Code is a string so that any leading zeros are kept.
	/// </summary>
	public class WhatsappAuthenticationMessage : WhatsAppMessage
	{
		/// <summary>
		/// Friendly template name. Can't container any emojis or binding parameters like {1}
		/// </summary>
		public string? Name { get; set; }
		/// <summary>
		/// Code to include in authentication message. Usually 4, 6 or 8 didgits.
		/// </summary>
		public string? Code { get; set; }
		/// <summary>
		/// Optional Schedule date that a message can be sent to the recipient at
		/// </summary>
		public DateTime? ScheduleDate { get; set; }
	}
	/// <summary>
	/// ScheduleDate is nullable here, so leaving it out sends immediately, unlike the DateTime
	/// fields elsewhere.
	/// </summary>
	public class WhatsappTemplateMessage : WhatsAppMessage
	{
		/// <summary>
		/// Template to send to a customer
		/// </summary>
		public TemplateMessage? Template { get; set; }
		/// <summary>
		/// Optional Schedule date that a message can be sent to the recipient at
		/// </summary>
		public DateTime? ScheduleDate { get; set; }
	}
	/// <summary>
	/// The class name is spelled as it stands, and renaming it would break callers.
	/// </summary>
	public class TemplateParamater
	{
		/// <summary>
		/// DocuGen field name the value is bound to.
		/// </summary>
		public string? Name { get; set; }
		/// <summary>
		/// Parameter value
		/// </summary>
		public string? Value { get; set; }
	}
	/// <summary>
	/// Media and Content are two ways to fill the header: supply attached media or a document name.
	/// </summary>
	public class HeaderParameter
	{
		/// <summary>
		/// Media only supported on image/* or application/pdf
		/// </summary>
		public WhatsAppMedia? Media { get; set; }
		/// <summary>
		/// Name of the document in DocuGen. This is the document's Name and not DisplayName. Please use Mimevel CRM to find the exact document name
		/// </summary>
		public string? Content { get; set; }
	}
	/// <summary>
	/// The JSON keys are snake_case because of the attributes; renaming the properties does not
	/// change the wire names.
	/// </summary>
	public class FlowData
	{
		/// <summary>
		/// Token used when generating the whatsapp message that can be retrieved in the Callback as FlowToken
		/// </summary>
		[JsonPropertyName("flow_token")]
		public string? Token { get; set; }
		/// <summary>
		/// Define the parameters that are needed when opening the WhatsApp Flow
		/// </summary>
		[JsonPropertyName("flow_parameters")]
		public Dictionary<string, object>? Parameters { get; set; }
	}
	/// <summary>
	/// Prefer ButtonValues. The body parameters are matched by name, but their order must still
	/// follow the template.
	/// </summary>
	public class TemplateMessage
	{
		/// <summary>
		///  Name of the external Mimevel Template. This is not provider template name.
		/// </summary>
		public string? Name { get; set; }
		/// <summary>
		/// Optional; Only supported for certain template types i.e: MediaHeader, RequestDocumentMediaHeader
		/// </summary>
		public HeaderParameter? HeaderParameter { get; set; }
		/// <summary>
		/// Optional; When template body contains {parameters} then provide them. Ensure the order in which the parameters are defined
		/// </summary>
		public List<TemplateParamater>? BodyParamaters { get; set; }
		/// <summary>
		/// Required for certain template types i.e: WhatsAppFlow. Use this property and do not use the other FlowID, FlowToken, FlowName, FlowAction define properties
		/// </summary>
		public FlowData? FlowData { get; set; }
		/// <summary>
		/// Positional values for the template's button parameters, in button order. Prefer ButtonValues.
		/// </summary>
		[Obsolete("Positional - use ButtonValues, keyed by DocuGen field name or URL button label.")]
		public List<string>? ButtonParamaters { get; set; }
		/// <summary>
		/// Button parameter values keyed by DocuGen field name, or by button label for a URL button carrying a
		/// {{parameter}} placeholder. Supersedes the positional ButtonParamaters.
		/// </summary>
		public Dictionary<string, string>? ButtonValues { get; set; }
	}
	/// <summary>
	/// Business profile fields to update; properties left null are simply null in the request.
	/// </summary>
	public class WhatsAppProfile : Base
	{
		public string? About { get; set; }
		public string? Address { get; set; }
		public string? Email { get; set; }
		public string? ProfilePictureUrl { get; set; }
		public List<string>? Websites { get; set; }
		public string? Vertical { get; set; }
		public string? Description { get; set; }
	}
}
