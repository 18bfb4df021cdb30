using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Core.Http
{
    /// <summary>
    /// Http request description.
    /// </summary>
    public class HttpRequest
    {
        public readonly HttpMethod Method;
        public readonly string Uri;
        public readonly string Query;
        public readonly RequestPlacement RequestPlacement;
        public readonly object Request;
        public readonly bool EnsureResponseHasSuccessStatusCode;

        readonly string _mediaType;

        /// <param name="method">Http method.</param>
        /// <param name="uri">Request uri.</param>
        /// <param name="request">Request body. Can be null.</param>
        /// <param name="requestPlacement">For non <see cref="Http.HttpMethod.Get"/> methods <paramref name="request"/> placement.</param>
        /// <param name="createQuery">For non <see cref="Http.HttpMethod.Get"/> methods define parameters string creation way.
        /// Use this if hash your own request.</param>
        /// <param name="mediaType">For non <see cref="Http.HttpMethod.Get"/> methods specify media type.</param>
        /// <param name="ensureResponseHasSuccessStatusCode">Executor will call <see cref="HttpResponseMessage.EnsureSuccessStatusCode"/>.</param>
        public HttpRequest(HttpMethod method, string uri, object request = null,
            RequestPlacement requestPlacement = RequestPlacement.WebForms, Func<object, string> createQuery = null,
            string mediaType = "application/x-www-form-urlencoded", bool ensureResponseHasSuccessStatusCode = true)
        {
            Method = method;
            RequestPlacement = requestPlacement;
            Request = request;
            EnsureResponseHasSuccessStatusCode = ensureResponseHasSuccessStatusCode;

            // For GET or QueryString placement the request is encoded into Uri and Query is empty.
            // A POST placed in the query string therefore sends an empty body.
            if (method == HttpMethod.Get || requestPlacement == RequestPlacement.QueryString)
            {
                Uri = request == null
                    ? uri
                    : UriQueryBuilder.Build(uri, request);
                Query = string.Empty;
            }
            else
            {
                Uri = uri;
                // When request is null on a non-GET method, Query stays null.
                if (request != null)
                    Query = createQuery != null ? createQuery(request) : UriQueryBuilder.Build(request, prependQuestionMark: false);
            }

            // A null mediaType falls back to form encoding, so content always gets a ContentType.
            _mediaType = mediaType ?? "application/x-www-form-urlencoded";
        }

        /// <summary>
        /// Get <see cref="HttpContent"/> for none <see cref="HttpMethod.Get"/> request.
        /// </summary>
        public virtual HttpContent GetContent()
        {
            // Only GET goes without content. Every other method gets a body, even when Query is
            // empty.
            if (Method == HttpMethod.Get)
                return null;

            // The charset is set to utf-8 whatever media type was given.
            return new ByteArrayContent(HttpUtil.GetRequestBytes(Query))
            {
                Headers = { ContentType = new MediaTypeHeaderValue(_mediaType) { CharSet = "utf-8" } }
            };
        }
    }
}
