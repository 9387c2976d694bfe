/*
 * Sends requests to the Mimevel CRM messaging endpoints through its own HttpClient, repeating the
 * token handling, JSON options and error reading of MimevelApiClient against the Messaging route.
 * Each public call builds a path under BaseRoute. GetAsync or PostAsync sends it, and ReadAsync
 * throws MimevelApiException on a non-success status before the body is deserialized.
 * AuthenticateAsync stores the token both in CurrentToken and in the client's default
 * Authorization header, and EnsureAuthenticatedAsync reads CurrentToken to decide whether to
 * authenticate again.
 */
using Mimevel.CRM.SDK.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Client for the Mimevel CRM multi-channel messaging API.
    /// </summary>
    public class MimevelMessagingClient : IMimevelMessagingClient
    {
        /// <summary>
        /// Same one hour early renewal as MimevelApiClient, so both kinds of client refresh tokens
        /// at the same time.
        /// </summary>
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromHours(1);

        /// <summary>
        /// Every endpoint, Authenticate included, is appended to this after a slash.
        /// </summary>
        private const string BaseRoute = "api/v4.0/CRMApi/Messaging";

        private readonly HttpClient _httpClient;
        /// <summary>
        /// Camel case going out, case-insensitive reading coming back, as in MimevelApiClient.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };

        public MimevelMessagingClient(string baseUrl)
        {
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(baseUrl)
            };
        }

        public MimevelMessagingClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Only a successful AuthenticateAsync sets this, and SetBearerToken leaves it as it was,
        /// so EnsureAuthenticatedAsync still authenticates after a SetBearerToken call on its own.
        /// </summary>
        public Token CurrentToken { get; private set; }

        /// <summary>
        /// Changes the HttpClient's default headers, so the token signs every later request made on
        /// that instance.
        /// </summary>
        public void SetBearerToken(string token)
        {
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
        }

        public async Task<Token> AuthenticateAsync(AuthenticationModel model,
            CancellationToken cancellationToken = default)
        {
            // Authenticates against the Messaging route, unlike MimevelApiClient, which always
            // uses the Whatsapp route.
            var token = await PostAsync<Token>("Authenticate", model, cancellationToken);

            // A null token, or one without TokenData, is still returned but neither signs requests
            // nor replaces CurrentToken.
            if (token != null && !string.IsNullOrEmpty(token.TokenData))
            {
                SetBearerToken(token.TokenData);
                CurrentToken = token;
            }

            return token;
        }

        public Task<Token> EnsureAuthenticatedAsync(AuthenticationModel model,
            CancellationToken cancellationToken = default)
        {
            // With Expires at 12:00 UTC, a call at 10:30 finds 11:00 later than now and reuses the
            // token, while a call at 11:15 authenticates again.
            var token = CurrentToken;

            // The inverse of IsExpiring in MimevelApiClient: valid only while more than the margin
            // remains.
            if (token != null && !string.IsNullOrEmpty(token.TokenData) &&
                token.Expires - ExpiryMargin > DateTime.UtcNow)
            {
                return Task.FromResult(token);
            }

            return AuthenticateAsync(model, cancellationToken);
        }

        /// <summary>
        /// Returns the Test body as raw text with no JSON parsing, though an error status still
        /// throws.
        /// </summary>
        public async Task<string> TestAsync(CancellationToken cancellationToken = default)
        {
            var response = await _httpClient.GetAsync(BaseRoute + "/Test",
                cancellationToken);

            return await ReadAsync("Test", response);
        }

        public Task<ApiResult> SendTemplateMessageAsync(MessagingTemplateMessage model,
            CancellationToken cancellationToken = default)
        {
            return PostAsync<ApiResult>("SendTemplateMessage", model, cancellationToken);
        }

        public Task<MessageStatusResult> GetMessageStatusAsync(Guid messageId,
            CancellationToken cancellationToken = default)
        {
            // Format D writes the id as hex digits in hyphenated groups, which need no URL
            // escaping.
            return GetAsync<MessageStatusResult>("MessageStatus?messageId=" +
                messageId.ToString("D"), cancellationToken);
        }

        public Task<List<TemplateModel>> GetTemplatesAsync(
            CancellationToken cancellationToken = default)
        {
            return GetAsync<List<TemplateModel>>("GetTemplates", cancellationToken);
        }

        public Task<WhatsappDBParameters> GetTemplateParametersAsync(string templateName,
            CancellationToken cancellationToken = default)
        {
            // A null name is sent as an empty templatename value, and other names are escaped, so
            // a space becomes %20.
            return GetAsync<WhatsappDBParameters>("GetTemplateParameters?templatename=" +
                Uri.EscapeDataString(templateName ?? ""), cancellationToken);
        }

        private async Task<T> PostAsync<T>(string endpoint, object data,
            CancellationToken cancellationToken)
        {
            var content = new StringContent(JsonSerializer.Serialize(data, _jsonOptions),
                Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(BaseRoute + "/" + endpoint,
                content, cancellationToken);

            return JsonSerializer.Deserialize<T>(await ReadAsync(endpoint, response), _jsonOptions);
        }

        private async Task<T> GetAsync<T>(string endpoint, CancellationToken cancellationToken)
        {
            var response = await _httpClient.GetAsync(BaseRoute + "/" + endpoint,
                cancellationToken);

            // ReadAsync throws before any parsing, and the endpoint it reports includes the query
            // string, eg the message id.
            return JsonSerializer.Deserialize<T>(await ReadAsync(endpoint, response), _jsonOptions);
        }

        private static async Task<string> ReadAsync(string endpoint, HttpResponseMessage response)
        {
            // The body is read before the status check so that a failure carries the response
            // text, and missing content counts as an empty body.
            var body = response.Content == null
                ? ""
                : await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new MimevelApiException(endpoint, response.StatusCode, body);
            }

            return body;
        }
    }
}
