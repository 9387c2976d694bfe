/*
 * Exposes the WhatsApp endpoints as one-line wrappers over the request methods inherited from
 * MimevelApiClient, which also holds the bearer token and the authentication calls. Each wrapper
 * names an endpoint and a result type. The private PostAsync and GetAsync overloads fix the route
 * to BaseRoute and then hand off to the base versions, which throw MimevelApiException on a
 * non-success status and otherwise deserialize the body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimevel.CRM.SDK.Models;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Client for the Mimevel CRM WhatsApp API.
    /// </summary>
    /// <remarks>
    /// Authenticate first with <see cref="MimevelApiClient.AuthenticateAsync"/> (which attaches
    /// the returned bearer token), or supply a token obtained elsewhere via
    /// <see cref="MimevelApiClient.SetBearerToken"/>.
    /// </remarks>
    public class MimevelWhatsappClient : MimevelApiClient, IMimevelWhatsappClient
    {
        /// <summary>
        /// The same route that MimevelApiClient authenticates against.
        /// </summary>
        private const string BaseRoute = "api/v4.0/CRMApi/Whatsapp";

        public MimevelWhatsappClient(string baseUrl) : base(baseUrl) { }

        public MimevelWhatsappClient(HttpClient httpClient) : base(httpClient) { }

        /// <summary>
        /// This overload has one parameter fewer than the protected base method, so the wrappers
        /// below resolve to it, and it supplies BaseRoute as the route.
        /// </summary>
        private Task<T> PostAsync<T>(string endpoint, object data, CancellationToken cancellationToken)
            => PostAsync<T>(BaseRoute, endpoint, data, cancellationToken);

        private Task<T> GetAsync<T>(string endpoint, CancellationToken cancellationToken)
            => GetAsync<T>(BaseRoute, endpoint, cancellationToken);

        /// <summary>
        /// Reads the Test body as a plain string, so no JSON parsing is attempted on it.
        /// </summary>
        public Task<string> TestAsync(CancellationToken cancellationToken = default)
        {
            return GetStringAsync(BaseRoute, "Test", cancellationToken);
        }

        /// <summary>
        /// Each send method posts its model as camel-case JSON and returns the ApiResult, read
        /// case-insensitively.
        /// </summary>
        public Task<ApiResult> SendMessageAsync(WhatsAppMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendMessage", model, cancellationToken);

        public Task<ApiResult> SendMediaMessageAsync(WhatsappMediaMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendMediaMessage", model, cancellationToken);

        public Task<ApiResult> SendButtonMessageAsync(WhatsappButtonMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendButtonMessage", model, cancellationToken);

        public Task<ApiResult> SendListMessageAsync(WhatsappListMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendListMessage", model, cancellationToken);

        public Task<ApiResult> SendFlowMessageAsync(WhatsappFlowMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendFlowMessage", model, cancellationToken);

        public Task<ApiResult> SendTemplateMessageAsync(WhatsappTemplateMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendTemplateMessage", model, cancellationToken);

        public Task<ApiResult> SendDocuGenMessageAsync(SendGenDocMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendDocuGenMessage", model, cancellationToken);

        public Task<ApiResult> SendAuthenticationMessage(WhatsappAuthenticationMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendAuthenticationMessage", model, cancellationToken);

        public Task<ApiResult> SendCarouselMessageAsync(SendCarouselMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendCarouselMessage", model, cancellationToken);

        public Task<ApiResult> SendUrlMessageAsync(SendUrlMessage model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("SendUrlMessage", model, cancellationToken);

        /// <summary>
        /// A null id becomes an empty automationid value, and the id is escaped. The full endpoint
        /// with its query is what MimevelApiException reports on failure.
        /// </summary>
        public Task<DefineAutomationModel> DefineAutomationAsync(string automationId, CancellationToken cancellationToken = default)
            => GetAsync<DefineAutomationModel>("DefineAutomation?automationid=" + Uri.EscapeDataString(automationId ?? ""), cancellationToken);

        /// <summary>
        /// As in DefineAutomationAsync, a null name is sent as an empty value.
        /// </summary>
        public Task<WhatsappDBParameters> GetTemplateParametersAsync(string templateName, CancellationToken cancellationToken = default)
            => GetAsync<WhatsappDBParameters>("GetTemplateParameters?templatename=" + Uri.EscapeDataString(templateName ?? ""), cancellationToken);

        public Task<List<TemplateModel>> GetTemplatesAsync(CancellationToken cancellationToken = default)
            => GetAsync<List<TemplateModel>>("GetTemplates", cancellationToken);

        public Task<BaseApiResult> UpdateProfileAsync(WhatsAppProfile model, CancellationToken cancellationToken = default)
            => PostAsync<BaseApiResult>("UpdateProfile", model, cancellationToken);

        /// <summary>
        /// The endpoint is called with POST but takes no input, so an empty anonymous object is
        /// sent, which serializes to {}.
        /// </summary>
        public Task<WhatsAppProfile> GetBusinessProfileAsync(CancellationToken cancellationToken = default)
            => PostAsync<WhatsAppProfile>("GetBusinessProfile", new { }, cancellationToken);

        /// <summary>
        /// Answers with ApiResult like the send methods, and the model is serialized with the base
        /// client's camel-case options.
        /// </summary>
        public Task<ApiResult> StartAutomation(StartAutomationModel model, CancellationToken cancellationToken = default)
            => PostAsync<ApiResult>("StartAutomation", model, cancellationToken);
    }
}
