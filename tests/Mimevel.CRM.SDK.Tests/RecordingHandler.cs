using System.Net;
using System.Text;

namespace Mimevel.CRM.SDK.Tests
{
    /// <summary>
    /// Answers each request with the next status and JSON a test queued (the last one repeats), and
    /// keeps every request with its body so a test can read what the client sent.
    /// </summary>
    public sealed class RecordingHandler : HttpMessageHandler
    {
        private readonly Queue<(HttpStatusCode Status, string Json)> _answers = new();

        public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

        public RecordingHandler Answer(string json, HttpStatusCode status = HttpStatusCode.OK)
        {
            _answers.Enqueue((status, json));
            return this;
        }

        /// <summary>An HttpClient over this handler, on a base address as a caller configures it.</summary>
        public HttpClient Client() => new(this) { BaseAddress = new Uri("http://mimevel.test/") };

        /// <summary>The path and query of the last request, without the leading slash.</summary>
        public string LastRoute => Requests[^1].Request.RequestUri!.PathAndQuery.TrimStart('/');

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
            var (status, json) = _answers.Count > 1 ? _answers.Dequeue() : _answers.Peek();
            return new HttpResponseMessage(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }
    }
}
