using Mimevel.CRM.SDK.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Shared HTTP behaviour for the Mimevel CRM API clients: holding a bearer
    /// token, signing requests with it, and turning a response into typed
    /// data or a <see cref="MimevelApiException"/>.
    /// </summary>
    /// <remarks>
    /// A product's client derives from this and supplies its own route -
    /// Whatsapp lives under <c>CRMApi/Whatsapp</c>, leads under
    /// <c>CRMApi/Leads</c>. Authenticating always goes through the Whatsapp
    /// route.
    /// </remarks>
    public abstract class MimevelApiClient
    {
        // Asks for a fresh token this long before the API would refuse it, so
        // a request already in flight does not land on an expired one.
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromHours(1);

        /// <summary>
        /// Authentication posts to the Whatsapp route whichever derived client calls it, so the
        /// leads client signs in through the same endpoint.
        /// </summary>
        private const string AuthenticateRoute = "api/v4.0/CRMApi/Whatsapp";

        private readonly HttpClient _httpClient;
        private readonly JsonSerializerOptions _jsonOptions;

        /// <summary>
        /// Creates its own HttpClient from the base address; a relative base path needs a trailing
        /// slash, or the last segment is dropped when routes are combined.
        /// </summary>
        protected MimevelApiClient(string baseUrl)
            : this(new HttpClient { BaseAddress = new Uri(baseUrl) })
        {
        }

        protected MimevelApiClient(HttpClient httpClient)
        {
            // A null client is rejected here, before any request could fail later with a less
            // clear error.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

            // Camel case on the way out, case-insensitive on the way in, so PascalCase and
            // camelCase response properties both bind.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true
            };
        }

        /// <summary>
        /// The token last signed requests with, or null until
        /// <see cref="AuthenticateAsync"/> sets one.
        /// </summary>
        public Token CurrentToken { get; private set; }

        /// <summary>
        /// Signs requests with a token obtained elsewhere - useful when tokens
        /// are cached between processes.
        /// </summary>
        public void SetBearerToken(string token)
        {
            // Changing the default header affects every request sent later through this
            // HttpClient, including one shared with other clients.
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
        }

        public async Task<Token> AuthenticateAsync(AuthenticationModel model,
            CancellationToken cancellationToken = default)
        {
            // The token is not checked for success first; a non-success status throws
            // MimevelApiException and leaves CurrentToken as it was.
            var token = await PostAsync<Token>(AuthenticateRoute, "Authenticate", model,
                cancellationToken).ConfigureAwait(false);

            // A response without token data is returned to the caller but never replaces the
            // header or CurrentToken.
            if (token != null && !string.IsNullOrEmpty(token.TokenData))
            {
                SetBearerToken(token.TokenData);
                CurrentToken = token;
            }

            return token;
        }

        /// <summary>
        /// Returns the current token, authenticating only when there is none.
        /// Authenticating is limited to five calls a minute, so a scheduled job
        /// should call this rather than <see cref="AuthenticateAsync"/> each run.
        /// </summary>
        public Task<Token> EnsureAuthenticatedAsync(AuthenticationModel model,
            CancellationToken cancellationToken = default)
        {
            var token = CurrentToken;

            // Reuses the token only while it has more than ExpiryMargin left; a token with under
            // an hour remaining triggers a new sign-in.
            if (token != null && !string.IsNullOrEmpty(token.TokenData) && !IsExpiring(token))
            {
                return Task.FromResult(token);
            }

            return AuthenticateAsync(model, cancellationToken);
        }

        // Treat a token as expired a while early - a request made shortly
        // before the deadline would otherwise come back unauthorised.
        private static bool IsExpiring(Token token)
        {
            // With a one hour margin, a token expiring at 14:00 UTC counts as expiring from 13:00
            // UTC.
            return token.Expires - ExpiryMargin <= DateTime.UtcNow;
        }

        protected async Task<T> PostAsync<T>(string route, string endpoint, object data,
            CancellationToken cancellationToken)
        {
            var content = new StringContent(JsonSerializer.Serialize(data, _jsonOptions),
                Encoding.UTF8, "application/json");

            // Routes are relative, so they resolve against the HttpClient's BaseAddress.
            var response = await _httpClient.PostAsync(route + "/" + endpoint, content,
                cancellationToken).ConfigureAwait(false);

            // Read before deserialising so a failing status throws with the body rather than
            // failing as bad JSON.
            var body = await ReadAsync(endpoint, response).ConfigureAwait(false);

            // An empty or "null" body deserialises to null for reference types, so callers must
            // allow a null result.
            return JsonSerializer.Deserialize<T>(body, _jsonOptions);
        }

        protected async Task<T> GetAsync<T>(string route, string endpoint,
            CancellationToken cancellationToken)
        {
            var body = await GetStringAsync(route, endpoint, cancellationToken)
                .ConfigureAwait(false);

            return JsonSerializer.Deserialize<T>(body, _jsonOptions);
        }

        protected async Task<string> GetStringAsync(string route, string endpoint,
            CancellationToken cancellationToken)
        {
            var response = await _httpClient.GetAsync(route + "/" + endpoint,
                cancellationToken).ConfigureAwait(false);

            return await ReadAsync(endpoint, response).ConfigureAwait(false);
        }

        private static async Task<string> ReadAsync(string endpoint, HttpResponseMessage response)
        {
            // A response with no content is treated as an empty body rather than failing.
            var body = response.Content == null
                ? ""
                : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new MimevelApiException(endpoint, response.StatusCode, body);
            }

            return body;
        }
    }
}
