using System;
using System.Net.Http;

namespace Core.Http
{
    /// <summary>
    /// Creates the <see cref="HttpMessageHandler"/> that <see cref="HttpClientFactory"/> shares.
    /// </summary>
    public interface IHttpMessageHandlerFactory
    {
        /// <summary>
        /// Whether created handlers can be passed through a proxy configurator.
        /// </summary>
        bool IsProxySupported { get; }

        /// <summary>
        /// Raised with the new handler type when it changes.
        /// </summary>
        event Action<string> HandlerTypeChanged;

        /// <summary>
        /// Create a new handler.
        /// </summary>
        HttpMessageHandler Create();

        /// <summary>
        /// Choose the type of the handlers to create.
        /// </summary>
        void SetHandlerType(string handlerType);
    }
}
