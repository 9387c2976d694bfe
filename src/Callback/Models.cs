/*
 * Data shapes that System.Text.Json fills from callback bodies: CallbackDispatcher.Read turns a
 * POST body into UserPreferenceCallback, WhatsappStatus or MessageModel before passing it to the
 * handler. CallbackEnvelope holds the sender and business fields shared by envelope-style
 * callbacks, and its type argument sets the shape of the nested Data object. Each serialized
 * property fixes its JSON key with JsonPropertyName, and the computed flags are marked JsonIgnore
 * so they are not written out. The dispatcher's options read keys case-insensitively, so a key
 * with different casing still binds.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimevel.CRM.SDK.Callback
{
	/// <summary>
	/// The envelope of a TaltaRia callback, under PascalCase keys.
	/// </summary>
	public class CallbackEnvelope<TData>
	{
		[JsonPropertyName("Event")]
		public string? Event { get; set; }

		[JsonPropertyName("PhoneNumber")]
		public string? PhoneNumber { get; set; }

		[JsonPropertyName("ContactUserID")]
		public string? ContactUserID { get; set; }

		[JsonPropertyName("AuthorName")]
		public string? AuthorName { get; set; }

		[JsonPropertyName("BusinessNumber")]
		public string? BusinessNumber { get; set; }

		/// <summary>
		/// A missing Date key leaves DateTime.MinValue, because the property is not nullable.
		/// </summary>
		[JsonPropertyName("Date")]
		public DateTime Date { get; set; }

		/// <summary>
		/// Subclasses choose TData, as UserPreferenceCallback does with UserPreferenceData.
		/// </summary>
		[JsonPropertyName("Data")]
		public TData? Data { get; set; }
	}

	/// <summary>POST /UserPreferenceReceived.</summary>
	public class UserPreferenceCallback : CallbackEnvelope<UserPreferenceData>
	{
	}

	public class UserPreferenceData
	{
		[JsonPropertyName("PhoneNumber")]
		public string? PhoneNumber { get; set; }

		[JsonPropertyName("Category")]
		public string? Category { get; set; }

		[JsonPropertyName("Value")]
		public string? Value { get; set; }

		[JsonPropertyName("Detail")]
		public string? Detail { get; set; }

		[JsonPropertyName("OptedOut")]
		public bool OptedOut { get; set; }

		[JsonPropertyName("Date")]
		public DateTime Date { get; set; }

		/// <summary>
		/// Compares Category ignoring case, so "Marketing_Messages" gives true while a null
		/// Category gives false.
		/// </summary>
		[JsonIgnore]
		public bool IsMarketing => string.Equals(
			Category,
			"marketing_messages",
			StringComparison.OrdinalIgnoreCase
		);
	}

	/// <summary>POST /StatusReceived.</summary>
	public class WhatsappStatus
	{
		[JsonPropertyName("MessageID")]
		public Guid MessageID { get; set; }

		[JsonPropertyName("MessageStatus")]
		public string? MessageStatus { get; set; }

		[JsonPropertyName("Date")]
		public DateTime Date { get; set; }

		[JsonPropertyName("Errors")]
		public List<Error>? Errors { get; set; }

		[JsonPropertyName("ErrorMessage")]
		public string? ErrorMessage { get; set; }

		/// <summary>
		/// True only for failed, bounced or complained, in any casing; delivered or a null status
		/// gives false.
		/// </summary>
		[JsonIgnore]
		public bool IsFailure => string.Equals(
			MessageStatus,
			"failed",
			StringComparison.OrdinalIgnoreCase
		) || string.Equals(
			MessageStatus,
			"bounced",
			StringComparison.OrdinalIgnoreCase
		) || string.Equals(
			MessageStatus,
			"complained",
			StringComparison.OrdinalIgnoreCase
		);
	}

	/// <summary>An error reported with a message status.</summary>
	public class Error
	{
		/// <summary>
		/// These keys are lower snake case, unlike the PascalCase keys of the surrounding models.
		/// </summary>
		[JsonPropertyName("code")]
		public int Code { get; set; }

		[JsonPropertyName("title")]
		public string? Title { get; set; }

		[JsonPropertyName("message")]
		public string? Message { get; set; }

		[JsonPropertyName("error_data")]
		public ErrorData? ErrorData { get; set; }
	}

	public class ErrorData
	{
		[JsonPropertyName("details")]
		public string? Details { get; set; }
	}

	/// <summary>
	/// POST /WhatsappReceived and /WhatsappSent.
	/// Unknown fields are ignored.
	/// </summary>
	public class MessageModel
	{
		[JsonPropertyName("ID")]
		public Guid ID { get; set; }

		[JsonPropertyName("Content")]
		public string? Content { get; set; }

		[JsonPropertyName("MediaPath")]
		public string? MediaPath { get; set; }

		[JsonPropertyName("MessageType")]
		public string? MessageType { get; set; }

		[JsonPropertyName("MessageStatus")]
		public string? MessageStatus { get; set; }

		/// <summary>
		/// Nullable, so an absent or null ReplyToID stays null instead of becoming Guid.Empty.
		/// </summary>
		[JsonPropertyName("ReplyToID")]
		public Guid? ReplyToID { get; set; }

		[JsonPropertyName("AutomationID")]
		public Guid? AutomationID { get; set; }

		[JsonPropertyName("CampaignID")]
		public int? CampaignID { get; set; }

		[JsonPropertyName("SentDate")]
		public DateTime SentDate { get; set; }

		[JsonPropertyName("Reaction")]
		public string? Reaction { get; set; }

		[JsonPropertyName("MimeIcon")]
		public string? MimeIcon { get; set; }

		[JsonPropertyName("MimeType")]
		public string? MimeType { get; set; }

		/// <summary>
		/// Raw string left unparsed here; CallbackPayload.ParseInteractiveData and ParseMedia read
		/// it when needed and return null for blank or malformed JSON.
		/// </summary>
		[JsonPropertyName("Data")]
		public string? Data { get; set; }

		[JsonPropertyName("AuthorName")]
		public string? AuthorName { get; set; }

		[JsonPropertyName("PhoneNumber")]
		public string? PhoneNumber { get; set; }

		[JsonPropertyName("ContactUserID")]
		public string? ContactUserID { get; set; }

		[JsonPropertyName("BusinessNumber")]
		public string? BusinessNumber { get; set; }

		[JsonPropertyName("HasMedia")]
		public bool HasMedia { get; set; }

		[JsonPropertyName("IsFromMe")]
		public bool IsFromMe { get; set; }
	}
}
