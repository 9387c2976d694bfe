using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK.Callback
{
	/// <summary>
	/// Outcome of one dispatch, where Endpoint is null only when the path matched no callback and
	/// Error is null only when the callback was handled.
	/// </summary>
	public class CallbackDispatchResult
	{
		internal CallbackDispatchResult (CallbackDispatchStatus status, string endpoint, string error)
		{
			Status = status;
			Endpoint = endpoint;
			Error = error;
		}

		public CallbackDispatchStatus Status { get; }

		public string Endpoint { get; }

		public string Error { get; }

		/// <summary>True if a handler method ran to completion.</summary>
		public bool Handled =>
			Status == CallbackDispatchStatus.Handled;

		/// <summary>
		/// The HTTP status a webhook endpoint should answer with: 200 when
		/// the callback was handled, 404 for an unknown endpoint and 400
		/// for an empty or unreadable payload.
		/// </summary>
		public int SuggestedStatusCode =>
			Status switch
			{
				CallbackDispatchStatus.Handled => 200,
				CallbackDispatchStatus.UnknownEndpoint => 404,
				_ => 400,
			};
	}

	/// <summary>
	/// Routes a webhook POST to the matching method of one handler, so a server needs a single
	/// entry point for every callback.
	/// </summary>
	public class CallbackDispatcher
	{
		/// <summary>
		/// Shared across all dispatches, and case-insensitive names let camelCase and PascalCase
		/// bodies both bind.
		/// </summary>
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			PropertyNameCaseInsensitive = true,
			AllowTrailingCommas = true,
		};

		private readonly IMimevelCallbackHandler _handler;

		public CallbackDispatcher (IMimevelCallbackHandler handler)
		{
			// Failing here, at construction, keeps a null handler from surfacing later as a
			// NullReferenceException inside a dispatch.
			_handler =
				handler ?? throw new ArgumentNullException (nameof(handler));
		}

		/// <summary>
		/// Maps a callback URL to the endpoint constant, or null when the path
		/// is not a known TaltaRia callback. Matching is on the final
		/// segment, so
		/// a callback URL may carry a prefix or a query string.
		/// </summary>
		public static string MatchEndpoint (string path)
		{
			if (string.IsNullOrWhiteSpace (path)) {
				return null;
			}

			string value = path.Trim ();

			// The query string is cut before trailing slashes are trimmed, so
			// "/api/LeadReceived/?x=1" still ends in "LeadReceived".
			int query = value.IndexOf ('?');
			if (query >= 0) {
				value = value.Substring (0, query);
			}

			// Without this, a trailing slash would leave an empty final segment and nothing would
			// match.
			value = value.TrimEnd ('/');

			int slash = value.LastIndexOf ('/');
			// A path with no slash is compared whole, so a bare "LeadReceived" matches too.
			string segment = slash >= 0 ? value.Substring (slash + 1) : value;

			// Each constant starts with '/', which Substring(1) drops before comparing it with the
			// bare segment.
			foreach (string endpoint in CallbackEndpoints.All) {
				if (string.Equals (
					    endpoint.Substring (1),
					    segment,
					    StringComparison.OrdinalIgnoreCase
				    )) {
					// The canonical constant is returned rather than the caller's casing, so the
					// exact-case switch in DispatchAsync always finds it.
					return endpoint;
				}
			}

			return null;
		}

		public static bool Handles (string path) =>
			MatchEndpoint (path) != null;

		/// <summary>
		/// Reads the JSON body of a callback POST and dispatches it to the
		/// matching handler method, so the server calls one method rather
		/// than
		/// pairing each endpoint with its DTO. Answer the POST
		/// using
		/// <see cref="CallbackDispatchResult.SuggestedStatusCode" />.
		/// </summary>
		public async Task<CallbackDispatchResult> DispatchAsync (
			string path,
			string json,
			CancellationToken cancellationToken = default
		)
		{
			string endpoint = MatchEndpoint (path);
			if (endpoint == null) {
				return new CallbackDispatchResult (
					CallbackDispatchStatus.UnknownEndpoint,
					null,
					"Not a TaltaRia callback endpoint: " + path
				);
			}

			// Checked before deserializing so an empty body reports EmptyBody, which also maps to
			// a 400 reply.
			if (string.IsNullOrWhiteSpace (json)) {
				return new CallbackDispatchResult (
					CallbackDispatchStatus.EmptyBody,
					endpoint,
					"The request body was empty."
				);
			}

			try {
				// Each case must match a constant in CallbackEndpoints.All, and an endpoint
				// matched but missing here still reports Handled without calling the handler.
				switch (endpoint) {
				case "/WhatsappReceived":
					await _handler
						.MessageReceivedAsync (
							Read<MessageModel> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/WhatsappSent":
					await _handler
						.MessageSentAsync (
							Read<MessageModel> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/StatusReceived":
					await _handler
						.StatusReceivedAsync (
							Read<WhatsappStatus> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/AutomationStep":
					await _handler
						.AutomationStepAsync (
							Read<AutomationStepCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/AutomationComplete":
					await _handler
						.AutomationCompletedAsync (
							Read<AutomationCompleteCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/UserPreferenceReceived":
					await _handler
						.UserPreferenceReceivedAsync (
							Read<UserPreferenceCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/AutomaticEventReceived":
					await _handler
						.AutomaticEventReceivedAsync (
							Read<AutomaticEventCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/AccountUpdate":
					await _handler
						.AccountUpdatedAsync (
							Read<AccountUpdateCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/TemplateComponentsUpdate":
					await _handler
						.TemplateComponentsUpdatedAsync (
							Read<TemplateComponentsCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/BusinessCapabilityUpdate":
					await _handler
						.BusinessCapabilityUpdatedAsync (
							Read<BusinessCapabilityCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/AccountSettingsUpdate":
					await _handler
						.AccountSettingsUpdatedAsync (
							Read<AccountSettingsCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/TemplateStatusUpdate":
					await _handler
						.TemplateStatusUpdatedAsync (
							Read<TemplateStatusCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/FlowStatusUpdate":
					await _handler
						.FlowStatusUpdatedAsync (
							Read<FlowStatusCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				case "/LeadReceived":
					await _handler
						.LeadReceivedAsync (
							Read<LeadReceivedCallback> (json),
							cancellationToken
						)
						.ConfigureAwait (false);
					break;
				}
			} catch (JsonException exception) {
				return new CallbackDispatchResult (
					CallbackDispatchStatus.Unreadable,
					endpoint,
					exception.Message
				);
			}

			return new CallbackDispatchResult (
				CallbackDispatchStatus.Handled,
				endpoint,
				null
			);
		}

		/// <summary>
		/// Reads a callback body with the dispatcher's serializer options.
		/// </summary>
		public static T Read<T> (string json) =>
			JsonSerializer.Deserialize<T> (json, Options);
	}
}
