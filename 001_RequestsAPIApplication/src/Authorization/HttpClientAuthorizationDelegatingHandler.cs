/*
 * Outgoing HttpClient requests get their authorization from one of two sources before they are
 * passed down the handler chain. A caller-supplied Ext-Authorization header wins: its first value
 * becomes the bearer token and the request is sent straight away. Otherwise, when there is a
 * current HTTP context, its Authorization header is copied. That header is then replaced by a
 * bearer built from the stored access_token, if there is one, and the Hide-Inmate-Unique-Reference
 * header is forwarded.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Requests.API.Application.Authorization
{
    public class HttpClientAuthorizationDelegatingHandler : DelegatingHandler
    {
        private readonly IHttpContextAccessor _httpContextAccesor;

        public HttpClientAuthorizationDelegatingHandler(IHttpContextAccessor httpContextAccesor)
        {
            _httpContextAccesor = httpContextAccesor;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IEnumerable<string> externalAuthorizationHeaderValues;

            // Only the first Ext-Authorization value is used. The header is removed so it does not
            // travel downstream, and returning here skips all context-based forwarding.
            if (request.Headers.TryGetValues("Ext-Authorization", out externalAuthorizationHeaderValues))
            {
                var extAuthHeader = externalAuthorizationHeaderValues.FirstOrDefault();

                if (extAuthHeader != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", extAuthHeader);

                    request.Headers.Remove("Ext-Authorization");
                    return await base.SendAsync(request, cancellationToken);
                }
            }

            // Without a current HttpContext the request goes out with no headers added.
            if (_httpContextAccesor.HttpContext != null)
            {
                var authorizationHeader = _httpContextAccesor.HttpContext.Request.Headers["Authorization"];
                if (!string.IsNullOrEmpty(authorizationHeader))
                {
                    request.Headers.Add("Authorization", new List<string>() { authorizationHeader });
                }

                // Setting Authorization below overrides the header copied above, so the stored
                // access token takes precedence.
                var token = await GetToken();

                if (token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                var hideNumberHearderValues = _httpContextAccesor.HttpContext.Request.Headers["Hide-Inmate-Unique-Reference"];
                if (!string.IsNullOrEmpty(hideNumberHearderValues))
                {
                    request.Headers.Add("Hide-Inmate-Unique-Reference", hideNumberHearderValues.ToString());
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }

        async Task<string> GetToken()
        {
            const string ACCESS_TOKEN = "access_token";

            return await _httpContextAccesor.HttpContext.GetTokenAsync(ACCESS_TOKEN);
        }
    }
}
