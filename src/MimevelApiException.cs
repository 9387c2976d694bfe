using System.Net;
using System.Net.Http;

namespace Mimevel.CRM.SDK
{
    /// <summary>
    /// Raised when a Mimevel CRM API call returns a non-success status code. The
    /// raw response body is kept for diagnostics.
    /// </summary>
    public class MimevelApiException : HttpRequestException
    {
        /// <summary>
        /// Endpoint is the name passed by the client, which may include the query string.
        /// </summary>
        public MimevelApiException(string endpoint, HttpStatusCode statusCode, string responseBody)
            : base(BuildMessage(endpoint, statusCode, responseBody))
        {
            Endpoint = endpoint;
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }

        /// <summary>
        /// The API endpoint that was called, eg GetTemplates.
        /// </summary>
        public string Endpoint { get; }

        /// <summary>
        /// The HTTP status code returned by the API.
        /// </summary>
        public new HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The raw response body returned by the API.
        /// </summary>
        public string ResponseBody { get; }

        /// <summary>
        /// True when the API rejected the supplied credentials or token.
        /// </summary>
        public bool IsUnauthorized => StatusCode == HttpStatusCode.Unauthorized;

        /// <summary>
        /// True when too many requests were sent - the Authenticate endpoint is
        /// limited to 5 calls a minute.
        /// </summary>
        public bool IsRateLimited => StatusCode == (HttpStatusCode)429;

        private static string BuildMessage(string endpoint, HttpStatusCode statusCode, string responseBody)
        {
            // Example: a 401 from GetTemplates reads "failed with 401 Unauthorized." plus a hint.
            var message = $"MimevelCore API call to {endpoint} failed with {(int)statusCode} {statusCode}.";

            // 429 is compared by number because HttpStatusCode on .NET Standard 2.0 has no named
            // member for it.
            if (statusCode == (HttpStatusCode)429)
            {
                message += " Authenticate is limited to 5 attempts a minute - cache the token.";
            }
            else if (statusCode == HttpStatusCode.Unauthorized)
            {
                message += " The token is missing, expired or not valid for this number.";
            }

            if (!string.IsNullOrWhiteSpace(responseBody))
            {
                // The body is cut to 512 characters so a large error page cannot swamp logs;
                // ResponseBody keeps it whole.
                message += " Response: " + Truncate(responseBody, 512);
            }

            return message;
        }

        private static string Truncate(string value, int max)
        {
            // A string of exactly max characters is kept unchanged; a longer one becomes max
            // characters plus "...".
            return value.Length > max ? value.Substring(0, max) + "..." : value;
        }
    }
}
