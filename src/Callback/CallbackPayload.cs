using System.Collections.Generic;
using System.Text.Json;

namespace Mimevel.CRM.SDK.Callback
{
	/// <summary>
	/// Lenient parsers for string fields nested inside callbacks, where bad or empty input yields
	/// null instead of an exception.
	/// </summary>
	public static class CallbackPayload
	{
		/// <summary>
		/// Unlike the dispatcher's options, these also skip JSON comments.
		/// </summary>
		private static readonly JsonSerializerOptions Options =
			new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true,
				ReadCommentHandling = JsonCommentHandling.Skip,
				AllowTrailingCommas = true,
			};

		/// <summary>The interactive callback data of a button, list, flow, template, URL or carousel reply.</summary>
		public static InteractiveCallbackData? ParseInteractiveData(string? data) =>
			Parse<InteractiveCallbackData>(data);

		/// <summary>
		/// The media of an interactive reply. Returns null when this payload
		/// carries no media.
		/// </summary>
		public static Models.WhatsAppMedia? ParseMedia(string? data)
		{
			// Only the FileUrl, FileName and MimeType fields show a flat media object, since an
			// object with none of them set counts as no match.
			var media = Parse<Models.WhatsAppMedia>(data);
			if (media?.FileUrl is not null || media?.FileName is not null || media?.MimeType is not null)
			{
				return media;
			}

			// When no flat media is found, the same text is read as interactive data and its
			// nested Media is used.
			return ParseInteractiveData(data)?.Media;
		}

		/// <summary>The content of a shared location message.</summary>
		public static LocationContent? ParseLocation(string? content) =>
			Parse<LocationContent>(content);

		/// <summary>The id a client assigned to a selected button or list row.</summary>
		public static InteractiveReply? ParseInteractiveReply(string? content)
		{
			var reply = Parse<InteractiveReply>(content);
			// A body with no "id" is treated as no reply at all, even if it has a title.
			return reply?.ID is null ? null : reply;
		}

		/// <summary>The flow response fields of a completed WhatsApp<c>nfm_reply</c>.</summary>
		public static Dictionary<string, JsonElement> ParseFlowResponse(string? content) =>
			Parse<Dictionary<string, JsonElement>>(content) ?? new Dictionary<string, JsonElement>();

		/// <summary>
		/// Returns null for null, blank or malformed JSON, and also when the JSON literal is null.
		/// </summary>
		public static T? Parse<T>(string? json) where T : class
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				return null;
			}

			try
			{
				return JsonSerializer.Deserialize<T>(json, Options);
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// The data of an <c>interactive</c> callback: a button, list, flow,
	/// template, URL or carousel reply.
	/// </summary>
	public class InteractiveCallbackData
	{
		public string? Type { get; set; }

		public List<TemplateButton>? TemplateButtons { get; set; }

		/// <summary>Reply buttons.</summary>
		public Models.InteractiveButtons? Buttons { get; set; }

		/// <summary>List message.</summary>
		public Models.InteractiveList? List { get; set; }

		/// <summary>Flow message.</summary>
		public Models.InteractiveFlow? Flow { get; set; }

		/// <summary>Template message.</summary>
		public TemplateCallbackData? Template { get; set; }

		/// <summary>Call-to-action URL message.</summary>
		public Models.InteractiveClickToAction? Url { get; set; }

		/// <summary>Card carousel.</summary>
		public Models.InteractiveCarousel? Card { get; set; }

		/// <summary>The media of the message.</summary>
		public Models.WhatsAppMedia? Media { get; set; }

		/// <summary>
		/// Computed from Type, so it is never written to or read from JSON.
		/// </summary>
		[System.Text.Json.Serialization.JsonIgnore]
		public bool IsReply => string.Equals(Type, "button_reply", System.StringComparison.OrdinalIgnoreCase) ||
		                       string.Equals(Type, "list_reply", System.StringComparison.OrdinalIgnoreCase) ||
		                       string.Equals(Type, "nfm_reply", System.StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>The <c>Template</c> object of a template callback.</summary>
	public class TemplateCallbackData
	{
		public bool IsMarketing { get; set; }

		public string? Id { get; set; }

		public string? Language { get; set; }

		public Models.HeaderParameter? HeaderParameter { get; set; }

		public List<Models.TemplateParamater>? BodyParamaters { get; set; }

		public List<TemplateButtonParameter>? ButtonParamaters { get; set; }
	}

	/// <summary>A button parameter of a sent template.</summary>
	public class TemplateButtonParameter
	{
		public string? Text { get; set; }

		public string? Type { get; set; }

		public string? Index { get; set; }
	}

	/// <summary>A template button of a template callback.</summary>
	public class TemplateButton
	{
		public string? Type { get; set; }

		public string? Text { get; set; }

		public string? Url { get; set; }

		public string? FlowID { get; set; }

		public string? FlowAction { get; set; }

		public string? NavigateScreen { get; set; }
	}

	/// <summary>The content of a shared location message.</summary>
	public class LocationContent
	{
		/// <summary>
		/// Explicit lowercase names pin the wire keys, while reading still ignores case through the
		/// payload options.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("latitude")]
		public double Latitude { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("longitude")]
		public double Longitude { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("name")]
		public string? Name { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("address")]
		public string? Address { get; set; }
	}

	/// <summary>The id a client assigned to a selected button or list row.</summary>
	public class InteractiveReply
	{
		/// <summary>
		/// Only this field decides whether ParseInteractiveReply returns a reply.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string? ID { get; set; }
		
		[System.Text.Json.Serialization.JsonPropertyName("title")]
		public string? Title { get; set; }
	}
}
