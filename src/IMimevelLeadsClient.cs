using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimevel.CRM.SDK.Models;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Token state is per client instance; authenticating one client does not authorize the others.
    /// </summary>
    public interface IMimevelLeadsClient
    {
        /// <summary>Authenticate using a username and password. Stores and returns a bearer token.</summary>
        Task<Token> AuthenticateAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Return an existing valid token (authenticating only if needed).</summary>
        Task<Token> EnsureAuthenticatedAsync(AuthenticationModel model, CancellationToken cancellationToken = default);

        /// <summary>Use a pre-obtained bearer token (e.g. created out-of-band by Mimevel).</summary>
        void SetBearerToken(string token);

        /// <summary>The currently stored token, or null.</summary>
        Token CurrentToken { get; }

        /// <summary>
        /// Retrieve a single page of leads created between <paramref name="from"/> and
        /// <paramref name="to"/>. Use <paramref name="query"/> to page and/or filter.
        /// </summary>
        Task<LeadListResult> GetLeadsAsync(DateTimeOffset from, DateTimeOffset to, LeadQuery query = null, CancellationToken cancellationToken = default);

        /// <summary>Convenience: automatically walk all pages and return every matching lead.</summary>
        Task<List<Lead>> GetAllLeadsAsync(DateTimeOffset from, DateTimeOffset to, LeadQuery query = null, CancellationToken cancellationToken = default);
    }
}
