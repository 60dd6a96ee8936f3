using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MellaRa.Helpers
{
    /// <summary>
    /// Follows with a GET a redirect that the inner handler left unfollowed, so the caller gets
    /// the final answer.
    /// </summary>
    public class RedirectHandler : DelegatingHandler
    {
        public RedirectHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            int status = (int)response.StatusCode;
            if (status >= 300 && status < 400 && response.Headers.Location != null)
            {
                var location = new Uri(request.RequestUri, response.Headers.Location);
                response = await base.SendAsync(new HttpRequestMessage(HttpMethod.Get, location), cancellationToken);
            }
            return response;
        }
    }
}
