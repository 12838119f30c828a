using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Util;

namespace QuaroLix.Droid.Managers
{
    /// <summary>
    /// Writes one log line for each request the shared client sends and one for its answer.
    /// </summary>
    public class HttpLoggingHandler : DelegatingHandler
    {
        private const string Tag = "HttpLoggingHandler";

        public HttpLoggingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Log.Info(Tag, $"--> {request.Method} {request.RequestUri}");
            var response = await base.SendAsync(request, cancellationToken);
            Log.Info(Tag, $"<-- {(int)response.StatusCode} {request.Method} {request.RequestUri}");
            return response;
        }
    }
}
