using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimevel.CRM.SDK.Models;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Messaging and WhatsApp clients share the same template and authentication shapes but are
    /// separate contracts with their own stored token.
    /// </summary>
    public interface IMimevelMessagingClient
    {
        /// <summary>The stored bearer token, if already authenticated.</summary>
        Token CurrentToken { get; }

        /// <summary>Manually set a bearer token (use this if you obtain tokens out-of-band).</summary>
        void SetBearerToken(string token);

        /// <summary>Authenticate with username/password, obtain and store a bearer token.</summary>
        Task<Token> AuthenticateAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Returns the stored token if it is still valid, otherwise authenticates.</summary>
        Task<Token> EnsureAuthenticatedAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Check whether you are authorized to send messages.</summary>
        Task<string> TestAsync(CancellationToken cancellationToken = default);

        /// <summary>Send a Template type message.</summary>
        Task<ApiResult> SendTemplateMessageAsync(MessagingTemplateMessage model, CancellationToken cancellationToken = default);

        /// <summary>Get status of messages that were sent out through MimevelCRM.</summary>
        Task<MessageStatusResult> GetMessageStatusAsync(Guid messageId, CancellationToken cancellationToken = default);

        /// <summary>Get your account templates.</summary>
        Task<List<TemplateModel>> GetTemplatesAsync(CancellationToken cancellationToken = default);

        /// <summary>Get template parameters for your templates.</summary>
        Task<WhatsappDBParameters> GetTemplateParametersAsync(string templateName, CancellationToken cancellationToken = default);
    }
}
