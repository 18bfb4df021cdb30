using System.Net.Http;

namespace Core.Http
{
    /// <summary>
    /// Wraps the handler that <see cref="HttpClientFactory"/> builds.
    /// </summary>
    public interface IDelegatingHandlerFactory
    {
        /// <summary>
        /// Create the handler that wraps <paramref name="innerHandler"/>.
        /// </summary>
        DelegatingHandler Create(HttpMessageHandler innerHandler);
    }
}
