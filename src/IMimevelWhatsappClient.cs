using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimevel.CRM.SDK.Models;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Typed Mimevel WhatsApp client. Authenticate first to obtain a bearer token, then call
    /// the send/template methods which use that token automatically.
    /// </summary>
    public interface IMimevelWhatsappClient
    {
        /* Authentication */

        /// <summary>Authenticate with username/password, obtain and store a bearer token.</summary>
        Task<Token> AuthenticateAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Returns the stored token if it is still valid, otherwise authenticates.</summary>
        Task<Token> EnsureAuthenticatedAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Manually set a bearer token (use this if you obtain tokens out-of-band).</summary>
        void SetBearerToken(string token);

        /// <summary>The currently stored token, if already authenticated.</summary>
        Token CurrentToken { get; }

        /// <summary>Check whether you are authorized to send <see cref="WhatsAppMessage"/>s.</summary>
        Task<string> TestAsync(CancellationToken cancellationToken = default);


        /* Send Messages */

        /// <summary>Send a message through API.</summary>
        Task<ApiResult> SendMessageAsync(WhatsAppMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Media type message through API.</summary>
        Task<ApiResult> SendMediaMessageAsync(WhatsappMediaMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Button type message through API.</summary>
        Task<ApiResult> SendButtonMessageAsync(WhatsappButtonMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send List type message through API.</summary>
        Task<ApiResult> SendListMessageAsync(WhatsappListMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Flow type message through API.</summary>
        Task<ApiResult> SendFlowMessageAsync(WhatsappFlowMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Template type message through API.</summary>
        Task<ApiResult> SendTemplateMessageAsync(WhatsappTemplateMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send DocuGen type message through API.</summary>
        Task<ApiResult> SendDocuGenMessageAsync(SendGenDocMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Authentication type template message through API.</summary>
        Task<ApiResult> SendAuthenticationMessage(WhatsappAuthenticationMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Carousel type message through API.</summary>
        Task<ApiResult> SendCarouselMessageAsync(SendCarouselMessage model, CancellationToken cancellationToken = default);

        /// <summary>Send Url type message through API.</summary>
        Task<ApiResult> SendUrlMessageAsync(SendUrlMessage model, CancellationToken cancellationToken = default);

        /// <summary>Start Automation.</summary>
        Task<ApiResult> StartAutomation(StartAutomationModel model, CancellationToken cancellationToken = default);

        /// <summary>Check Automation Status.</summary>
        Task<DefineAutomationModel> DefineAutomationAsync(string automationId, CancellationToken cancellationToken = default);


        /* Templates */

        /// <summary>Fetch template parameters.</summary>
        Task<WhatsappDBParameters> GetTemplateParametersAsync(string templateName, CancellationToken cancellationToken = default);

        /// <summary>Fetch your WhatsApp templates.</summary>
        Task<List<TemplateModel>> GetTemplatesAsync(CancellationToken cancellationToken = default);


        /* Business profile & settings */

        /// <summary>Partially update a business profile.</summary>
        Task<BaseApiResult> UpdateProfileAsync(WhatsAppProfile model, CancellationToken cancellationToken = default);

        /// <summary>Fetch details about a business profile.</summary>
        Task<WhatsAppProfile> GetBusinessProfileAsync(CancellationToken cancellationToken = default);
    }
}
